/*
 * Wraps an OpenGL vertex array object and the buffers attached to it. The constructor generates
 * the vertex array. AddVertexBufferObject uploads float data into a new array buffer and binds it
 * to an attribute index, and AddIndexBufferObject uploads byte or ushort indices into an element
 * buffer. Both do this while the vertex array is bound, so the bindings are recorded in it. Enable
 * binds the vertex array for drawing, and Dispose deletes every tracked buffer and then the array.
 */
using System;
using System.Collections.Generic;
using OpenTK.Graphics.OpenGL;

namespace HighGL {
  public class VertexState : GLObject {
    /// <summary>
    /// Handles of every buffer created for this state, in creation order, so Dispose can delete
    /// each one.
    /// </summary>
    private readonly LinkedList<int> _buffers;

    public VertexState() {
      _buffers = new LinkedList<int>();

      int handle;
      GL.GenVertexArrays(1, out handle);
      this.Handle = handle;
    }

    public void AddVertexBufferObject(float[] data, int size, int index = 0) {
      if (Disposed) throw new ObjectDisposedException("Resource was disposed.");
      if (data == null) throw new ArgumentNullException("data must not be null.");
      // size is the number of components per vertex. For example, 12 floats with size 3 describe
      // four vertices, while size 5 is rejected because 12 is not a multiple of 5.
      if (size <= 0 || (data.Length % size) != 0) throw new ArgumentOutOfRangeException("size must be > 0 and a factor of the data length.");
      if (index < 0) throw new ArgumentOutOfRangeException("index must be >= 0.");

      int handle = 0;

      try {
        // Bind and fill the buffer with data.
        GL.BindVertexArray(this.Handle);
        
        GL.GenBuffers(1, out handle);
        // Recorded right after generation, so the catch can find and remove the handle if a later
        // step fails.
        _buffers.AddLast(handle);

        GL.BindBuffer(BufferTarget.ArrayBuffer, handle);

        if ((this.Error = GL.GetError()) != ErrorCode.NoError)
          throw new GLErrorException(this.Error, "Error while binding buffer.");

        // The byte length is the element count times four, so 12 floats give 48 bytes.
        GL.BufferData(
          BufferTarget.ArrayBuffer,
          new IntPtr(data.Length * sizeof(float)),
          data,
          BufferUsageHint.StaticDraw
        );

        if ((this.Error = GL.GetError()) != ErrorCode.NoError)
          throw new GLErrorException(this.Error, "Error while initializing buffer data.");

        // Set and enable vertex attributes.
        GL.VertexAttribPointer(index, size, VertexAttribPointerType.Float, false, 0, 0);

        if ((this.Error = GL.GetError()) != ErrorCode.NoError)
          throw new GLErrorException(this.Error, "Error while defining vertex attributes.");

        GL.EnableVertexAttribArray(index);

        if ((this.Error = GL.GetError()) != ErrorCode.NoError)
          throw new GLErrorException(this.Error, "Error while enabling vertex attributes.");

        // Unbinding keeps later buffer and attribute calls from changing this state.
        GL.BindVertexArray(0);
      } catch (Exception) {
        // Cleanup previous attributes to be kept out of chaos.
        GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
        // If generation never ran, handle is still 0, and deleting buffer 0 is ignored by GL.
        GL.DeleteBuffers(1, ref handle);
        GL.DisableVertexAttribArray(index);

        _buffers.Remove(handle);

        throw;
      }
    }

    /// <summary>
    /// The element size sets the byte length: 6 byte indices give 6 bytes, and 6 ushort indices
    /// give 12.
    /// </summary>
    public void AddIndexBufferObject(byte[] data) { _addIndexBufferObject(data, sizeof(byte)); }

    public void AddIndexBufferObject(ushort[] data) { _addIndexBufferObject(data, sizeof(ushort)); }

    private void _addIndexBufferObject<T>(T[] data, int sizeT) where T : struct {
      if (Disposed) throw new ObjectDisposedException("Resource was disposed.");
      if (data == null) throw new ArgumentNullException("data must not be null.");

      int handle = 0;

      try {
        // Bind and fill the buffer with data.
        GL.BindVertexArray(this.Handle);
        
        GL.GenBuffers(1, out handle);
        _buffers.AddLast(handle);

        // Binding ElementArrayBuffer while the vertex array is bound stores the index buffer in
        // the vertex array.
        GL.BindBuffer(BufferTarget.ElementArrayBuffer, handle);

        if ((this.Error = GL.GetError()) != ErrorCode.NoError)
          throw new GLErrorException(this.Error, "Error while binding buffer.");

        GL.BufferData(
          BufferTarget.ElementArrayBuffer,
          new IntPtr(data.Length * sizeT),
          data,
          BufferUsageHint.StaticDraw
        );

        if ((this.Error = GL.GetError()) != ErrorCode.NoError)
          throw new GLErrorException(this.Error, "Error while initializing buffer data.");
      } catch (Exception) {
        // Cleanup previous attributes to be kept out of chaos.
        GL.BindBuffer(BufferTarget.ElementArrayBuffer, 0);
        GL.DeleteBuffers(1, ref handle);

        _buffers.Remove(handle);

        throw;
      }
    }

    public void Enable() {
      if (Disposed) throw new ObjectDisposedException("Resource was disposed.");
      GL.BindVertexArray(this.Handle);
    }

    public override void Dispose() {
      if (Disposed) return;

      // Reset attribute binding to ensure the attribute removal, on no vertex array, so that
      // another state that is bound keeps its buffers.
      GL.BindVertexArray(0);
      GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
      GL.BindBuffer(BufferTarget.ElementArrayBuffer, 0);

      // Free up all buffers.
      foreach(int b in _buffers) { int bufs = b; GL.DeleteBuffers(1, ref bufs); }

      // Copied to a local because DeleteVertexArrays takes the handle by ref, and Handle is a
      // property.
      int vos = this.Handle;
      GL.DeleteVertexArrays(1, ref vos);
      // Emptied after deletion so that the list no longer names freed buffers.
      _buffers.Clear();

      base.Dispose();
    }
  }
}
