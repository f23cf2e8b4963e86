/*
 * Compiles one OpenGL shader stage from source text and keeps the uniform declarations the caller
 * passes, which ShaderProgram later merges and looks up. The constructor creates, sources and
 * compiles the shader, checking for errors after each step. On any failure it disposes itself
 * before rethrowing, so a half-built shader leaves the shared object set and its GL object is
 * deleted.
 */
using System;
using OpenTK.Graphics.OpenGL;

namespace HighGL {
  public class Shader : GLObject {
    private ShaderType _type;
    public ShaderType Type {
      get {
        if (Disposed) throw new ObjectDisposedException("Resource was disposed.");
        return _type;
      }
    }

    private ShaderVariable[] _uniforms;
    public ShaderVariable[] Uniforms {
      get {
        if (Disposed) throw new ObjectDisposedException("Resource was disposed.");
        return _uniforms;
      }
    }

    public Shader(ShaderType type, String source, params ShaderVariable[] uniforms) {
      if (String.IsNullOrWhiteSpace(source)) throw new ArgumentException("source contains no source code.");

      _type = type;
      // The array is kept as given. Null is allowed, and ShaderProgram skips it.
      _uniforms = uniforms;

      try {
        // Initialize shader.
        this.Handle = GL.CreateShader(type);

        if (this.Handle == 0)
          throw new GLException("Could not create the shader.");

        // Compile the shader.
        GL.ShaderSource(this.Handle, source);

        if ((this.Error = GL.GetError()) != ErrorCode.NoError)
          throw new GLErrorException(this.Error, "Error while specifying shader source.");

        GL.CompileShader(this.Handle);

        // Check for compile errors.
        int compileStatus;
        GL.GetShader(this.Handle, ShaderParameter.CompileStatus, out compileStatus);

        // GL reports a successful compile as 1. Any other status puts the driver's info log into
        // the exception message.
        if (compileStatus != 1) {
          throw new GLException(
            "Error while compiling the shader: " +
            GL.GetShaderInfoLog(this.Handle)
          );
        }
      } catch (Exception) { Dispose(); throw; }
    }

    public override void Dispose() {
      if (Disposed) return;

      // Free up shader resource.
      GL.DeleteShader(this.Handle);

      // Free up internal resources.
      _uniforms = null;

      base.Dispose();
    }
  }
}
