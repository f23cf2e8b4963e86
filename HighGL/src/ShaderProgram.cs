/*
 * Links compiled shaders into an OpenGL program and sets its uniforms by name. The constructor
 * checks for a vertex and a fragment shader, then attaches and links them. It merges every
 * shader's uniform list into one dictionary of copies and asks the linked program for each copy's
 * location. Each SetUniform overload checks the registered type and location, binds the program
 * and uploads the value. Dispose detaches and disposes the shaders it was given, so the program
 * owns them once construction starts.
 */
using System;
using System.Collections.Generic;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace HighGL {
  public class ShaderProgram : GLObject {
    private Shader[] _shaders;
    public Shader[] Shaders {
      get {
        if (Disposed) throw new ObjectDisposedException("Resource was disposed.");
        return _shaders;
      }
    }

    /// <summary>
    /// Keyed by uniform name. It holds copies of the shaders' ShaderVariable objects, so the
    /// locations written here do not change the shaders' own lists.
    /// </summary>
    private Dictionary<string, ShaderVariable> _uniforms;

    public ShaderProgram(params Shader[] shaders) {
      if (shaders == null) throw new ArgumentNullException();

      // Check if there is minimal one vertex and one fragment shader.
      bool hasVertexShader = false;
      bool hasFragmentShader = false;

      foreach (Shader s in shaders) {
        if (s.Type == ShaderType.VertexShader) hasVertexShader = true;
        if (s.Type == ShaderType.FragmentShader) hasFragmentShader = true;
      }

      if (!hasVertexShader || !hasFragmentShader)
        throw new ArgumentException("There must be at least one vertex and one fragment shader.");

      // Stored before the try so that Dispose, called from the catch, can detach and dispose these
      // shaders if setup fails. A failed constructor therefore also disposes the shaders passed
      // in.
      _shaders = shaders;

      try {
        // Initialize shader program.
        this.Handle = GL.CreateProgram();

        if (this.Handle == 0)
          throw new GLException("Could not create the program.");

        // Attach compiled shaders.
        foreach (Shader s in shaders) {
          GL.AttachShader(this.Handle, s.Handle);

          // Checked after each attach, so a failing shader stops the loop before linking.
          if ((this.Error = GL.GetError()) != ErrorCode.NoError)
            throw new GLErrorException(this.Error, "Error while attaching shader.");
        }

        // Link program.
        GL.LinkProgram(this.Handle);

        // Check for link errors.
        int linkStatus;
        GL.GetProgram(this.Handle, ProgramParameter.LinkStatus, out linkStatus);

        if (linkStatus != 1)
          throw new GLException("Could not link the program.");

        // Create optimized uniform list.
        this._uniforms = new Dictionary<string, ShaderVariable>();

        foreach (Shader s in this.Shaders) {
          if (s.Uniforms == null) continue;

          foreach (ShaderVariable u in s.Uniforms) {
            // Check whether a uniform with this name already registered.
            ShaderVariable uniform;

            // A name declared by several shaders is stored once. For example, a Matrix4 "mvp" in
            // both the vertex and the fragment shader gives one entry, while an int "mvp" in one
            // and a float "mvp" in the other throws.
            if (this._uniforms.ContainsKey(u.Name)) {
              // Check wether variable has same type.
              uniform = this._uniforms[u.Name];

              if (!uniform.Type.Equals(u.Type))
                throw new ArgumentException("Uniform name '" + u.Name + "' defined more than once with different types.");
            }

            // Add a copy of the registered uniform.
            else this._uniforms.Add(u.Name, u.Copy());
          }
        }

        // Find variable locations.
        foreach(ShaderVariable u in this._uniforms.Values)
          u.Location = GL.GetUniformLocation(this.Handle, u.Name);
      } catch(Exception) { Dispose(); throw; }
    }

    public void Use() {
      if (Disposed) throw new ObjectDisposedException("Resource was disposed.");
      GL.UseProgram(this.Handle);
    }

    public override void Dispose() {
      if (Disposed) return;

      // Clears the current program binding before deletion, whether or not this program is the one
      // bound.
      GL.UseProgram(0);

      // Free up shader resources. A shader disposed first, as GLObject.DisposeAll may do, is
      // already deleted.
      foreach(Shader s in this.Shaders) if (!s.Disposed) GL.DetachShader(this.Handle, s.Handle);

      // After this, the same Shader instances cannot be used by another program.
      foreach (Shader s in this.Shaders) s.Dispose();

      GL.DeleteProgram(this.Handle);

      // Free up internal resources.
      _shaders = null;
      _uniforms = null;

      base.Dispose();
    }

    /// <summary>
    /// An unknown name throws KeyNotFoundException from the dictionary lookup before any type
    /// check. Booleans are uploaded as the int 1 or 0.
    /// </summary>
    public void SetUniform(string name, bool value) {
      if (Disposed) throw new ObjectDisposedException("Resource was disposed.");

      ShaderVariable u = _uniforms[name];
      if (u.Type != typeof(bool)) throw new ArgumentException("value is of invalid type.");

      if (u.Location == -1) throw new InvalidOperationException("Location of variable '" + u.Name + "' not available.");
      int v = value ? 1 : 0;

      // Uniform calls target the program currently in use, so this program is bound first. The
      // binding stays in place afterwards.
      GL.UseProgram(this.Handle);
      GL.Uniform1(u.Location, v);
    }

    public void SetUniform(string name, int value) {
      if (Disposed) throw new ObjectDisposedException("Resource was disposed.");

      ShaderVariable u = _uniforms[name];
      if (u.Type != typeof(int)) throw new ArgumentException("value is of invalid type.");

      if (u.Location == -1) throw new InvalidOperationException("Location of variable '" + u.Name + "' not available.");

      GL.UseProgram(this.Handle);
      GL.Uniform1(u.Location, value);
    }


    public void SetUniform(string name, float value) {
      if (Disposed) throw new ObjectDisposedException("Resource was disposed.");

      ShaderVariable u = _uniforms[name];
      if (u.Type != typeof(float)) throw new ArgumentException("value is of invalid type.");

      if (u.Location == -1) throw new InvalidOperationException("Location of variable '" + u.Name + "' not available.");

      GL.UseProgram(this.Handle);
      GL.Uniform1(u.Location, value);
    }

    /// <summary>
    /// The ref parameter matches the OpenTK Uniform2 overload, which takes the vector by reference.
    /// </summary>
    public void SetUniform(string name, ref Vector2 value) {
      if (Disposed) throw new ObjectDisposedException("Resource was disposed.");

      ShaderVariable u = _uniforms[name];
      if (u.Type != typeof(Vector2)) throw new ArgumentException("value is of invalid type.");

      if (u.Location == -1) throw new InvalidOperationException("Location of variable '" + u.Name + "' not available.");

      GL.UseProgram(this.Handle);
      GL.Uniform2(u.Location, ref value);
    }

    public void SetUniform(string name, ref Vector3 value) {
      if (Disposed) throw new ObjectDisposedException("Resource was disposed.");

      ShaderVariable u = _uniforms[name];
      if (u.Type != typeof(Vector3)) throw new ArgumentException("value is of invalid type.");

      if (u.Location == -1) throw new InvalidOperationException("Location of variable '" + u.Name + "' not available.");

      GL.UseProgram(this.Handle);
      GL.Uniform3(u.Location, ref value);
    }

    public void SetUniform(string name, ref Vector4 value) {
      if (Disposed) throw new ObjectDisposedException("Resource was disposed.");

      ShaderVariable u = _uniforms[name];
      if (u.Type != typeof(Vector4)) throw new ArgumentException("value is of invalid type.");

      if (u.Location == -1) throw new InvalidOperationException("Location of variable '" + u.Name + "' not available.");

      GL.UseProgram(this.Handle);
      GL.Uniform4(u.Location, ref value);
    }

    public void SetUniform(string name, ref Matrix4 value) {
      if (Disposed) throw new ObjectDisposedException("Resource was disposed.");

      ShaderVariable u = _uniforms[name];
      if (u.Type != typeof(Matrix4)) throw new ArgumentException("value is of invalid type.");

      if (u.Location == -1) throw new InvalidOperationException("Location of variable '" + u.Name + "' not available.");

      GL.UseProgram(this.Handle);
      // false uploads the matrix without transposing it.
      GL.UniformMatrix4(u.Location, false, ref value);
    }
  }

  /// <summary>
  /// Describes a uniform by its name and by the C# type that a SetUniform overload must match.
  /// ShaderProgram fills in Location on its own copies, and the shaders' declarations keep the
  /// value they were created with, 0 by default.
  /// </summary>
  public class ShaderVariable {
    public readonly string Name;
    public readonly Type Type;
    public int Location;

    public ShaderVariable(string name, Type type, int location = 0) {
      this.Name = name;
      this.Type = type;
      this.Location = location;
    }

    /// <summary>
    /// Makes a separate instance with the same name, type and location, so setting Location on the
    /// copy leaves the original untouched.
    /// </summary>
    public ShaderVariable Copy() { return new ShaderVariable(this.Name, this.Type, this.Location); }
  }
}
