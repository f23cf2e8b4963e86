/*
 * Base class for OpenGL resource wrappers, holding a handle that subclasses assign once, the last
 * error code seen, and a disposed flag. Every instance registers in a shared static set when
 * constructed, which lets DisposeAll release everything still alive. Subclass Dispose overrides
 * free their GL objects first and then call this Dispose, which clears the handle and leaves the
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK.Graphics.OpenGL;

namespace HighGL {
  public abstract class GLObject : IDisposable {
    private static readonly HashSet<GLObject> _currentObjects = new HashSet<GLObject>();

    public static void DisposeAll() {
      lock (_currentObjects) {
        // Each Dispose removes its own object from the set, so the loop ends once every object has
        // disposed itself. The lock is reentrant, so the nested Remove does not block.
        while (_currentObjects.Count > 0)
          _currentObjects.First().Dispose();
      }
    }

    private int _handle;
    public int Handle {
      get {
        if (_disposed) throw new ObjectDisposedException("Resource was disposed.");
        return _handle;
      }
      protected set {
        if (_disposed) throw new ObjectDisposedException("Resource was disposed.");
        // Zero counts as unset, so a handle that is still 0 can be assigned again.
        if (_handle != 0) throw new InvalidOperationException("Handle is already set and can only be set once.");
        _handle = value;
      }
    }

    public ErrorCode Error { get; protected set; }

    private bool _disposed;
    public bool Disposed {
      get { return _disposed; }
    }

    public GLObject() {
      this.Error = ErrorCode.NoError;

      lock (_currentObjects) _currentObjects.Add(this);
    }

    public virtual void Dispose() {
      if (_disposed) return;
     
      _handle = 0;

      _disposed = true;
      lock (_currentObjects) _currentObjects.Remove(this);
    }
  }
}
