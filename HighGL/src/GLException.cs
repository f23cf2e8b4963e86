/*
 * Exception types for OpenGL failures. GLException carries only a message, while GLErrorException
 * also records the ErrorCode that GL.GetError returned, so callers can branch on the code and not
 * parse the text.
 */
using System;
using System.Runtime.Serialization;
using OpenTK.Graphics.OpenGL;

namespace HighGL {
  [Serializable]
  public class GLException : ApplicationException {
    public GLException() { }

    public GLException(string message) : base(message) { }

    public GLException(string message, Exception inner) : base(message, inner) { }

    protected GLException(SerializationInfo info, StreamingContext context) : base(info, context) { } 
  }

  [Serializable]
  public class GLErrorException : GLException {
    public ErrorCode Error { get; private set; }

    /// <summary>
    /// Passes an empty message, so Error alone describes the failure.
    /// </summary>
    public GLErrorException(ErrorCode error) : this(error, string.Empty) { }

    public GLErrorException(ErrorCode error, string message) : base(message) { this.Error = error; }

    protected GLErrorException(SerializationInfo info, StreamingContext context) : base(info, context) { } 
  }
}
