/*
 * Renders a 3D texture as a volume with OpenGL by linking one vertex shader, the main fragment
 * shader and one of several alpha fragment shaders into a single program. Static tables map each
 * shader to its resource source and declared uniforms, and each public uniform enum value to its
 * GLSL name. Factory methods check their arguments, build the renderer through the private
 * constructor, then set the uniforms the chosen alpha shader needs; the reference variant also
 * hooks private events to bind a second texture. Property setters upload to the program at once,
 * so the program must exist before they are assigned. Render draws the box mesh each frame and
 * Dispose releases the GL objects.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using HighGL;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using VideoDVR.Properties;

namespace VideoDVR {
	/// <summary>
	/// Instances come only from the static factory methods because the constructor is private, and
	/// the alpha shader chosen at creation cannot be changed later.
	/// </summary>
	internal sealed class DVRRenderer : IDisposable {
		/// <summary>
		/// Specifies one of the shaders.
		/// </summary>
		public enum Shaders {
			DVRVert,
			DVRFrag,
			AlphaStatic,
			AlphaHue,
			AlphaUVDIFRef,
			AlphaYDIFRef,
			AlphaYMSERef,
			AlphaYDIFSeq,
			AlphaYMSESeq,
			AlphaUVDIFSeq,
		}
		/// <summary>
		/// Defines the diffenrence that is visualized.
		/// </summary>
		public enum DifferenceMetric {
			YDIF,
			YMSE,
			UVDIF,
		}
		/// <summary>
		/// Specifies all uniforms of the shaders.
		/// </summary>
		public enum ShaderUniform {
			SampleDistance,
			SampleDistanceRef,
			VolumeAlphaConst,
			VolumeAlphaHueRange,
			VolumeAlphaHueMax,
			BlendColor,
			SelectedSlice,
			SliceContext,
		}

		#region Check if Shader Supported

		/// <summary>
		/// Several GLSL names differ from the enum names: VolumeAlphaConst maps to "Alpha",
		/// VolumeAlphaHueRange to "HueRange" and VolumeAlphaHueMax to "AlphaMax". Every SetUniform
		/// overload looks its name up here.
		/// </summary>
		private static readonly Dictionary<ShaderUniform, string> _uniformNames;

		#endregion
		#region Setup Shader Information

		/// <summary>
		/// Each entry pairs the shader source text from the resources with the uniforms passed to
		/// the Shader constructor.
		/// </summary>
		private static readonly Dictionary<Shaders, Tuple<string, ShaderVariable[]>> _shaderInfo;

		/// <summary>
		/// The static constructor registers all ten Shaders values, so the exception is reached
		/// only for an integer cast to Shaders outside the enum.
		/// </summary>
		public static Tuple<string, ShaderVariable[]> GetShaderInformation(Shaders shader) {
			if (_shaderInfo.ContainsKey(shader))
				return _shaderInfo[shader];
			throw new ApplicationException("Invalid alpha shader. Not supported by this renderer.");
		}

		#endregion
		#region Setup Shader and OpenGL Objects

		/// <summary>
		/// BeginRender fires just before the draw call, EndRender just after it, and Disposing at
		/// the end of Dispose.
		/// </summary>
		private event EventHandler BeginRender;
		private event EventHandler EndRender;
		private event EventHandler Disposing;
		private Texture _volume = null;
		private Texture _transferFunction = null;
		private VertexState _vertexState = null;
		private ShaderProgram _program = null;
		private Quaternion _volumeRotation;
		private Vector3 _cameraPosition;
		private bool _transferFunctionEnabled;

		/// <summary>
		/// Sets the rotation of the volume in the 3D scene.
		/// </summary>
		public Quaternion VolumeRotation {
			get { return _volumeRotation; }
			set {
				_volumeRotation = value;
				// The transposed matrix is uploaded; for a pure rotation the transpose equals the
				// inverse rotation.
				Matrix4 rot = Matrix4.Transpose(Matrix4.Rotate(value));
				_program.SetUniform("ModelMatrix", ref rot);
			}
		}
		/// <summary>
		/// Sets the position of the camera in the 3D scene.
		/// </summary>
		public Vector3 CameraPosition {
			get { return _cameraPosition; }
			set {
				_cameraPosition = value;
				// The view always looks at the origin with +Y up, so the default position (0, 0,
				// 2) views along -Z.
				Matrix4 view = Matrix4.LookAt(_cameraPosition, Vector3.Zero, Vector3.UnitY);
				_program.SetUniform("ViewMatrix", ref view);
				// The position is also uploaded on its own because the main fragment shader
				// declares it as a separate uniform.
				_program.SetUniform("CameraPosition", ref _cameraPosition);
			}
		}
		/// <summary>
		/// Gets or sets whether the transfer function shall be used.
		/// </summary>
		public bool TransferFunctionEnabled {
			get { return _transferFunctionEnabled; }
			set {
				_transferFunctionEnabled = value;
				_program.SetUniform("TransferFunctionEnabled", value);
			}
		}

		#endregion
		#region Static Construction

		/// <summary>
		/// Fills both lookup tables once, before any factory or constructor can read them.
		/// </summary>
		static DVRRenderer() {
			_uniformNames = new Dictionary<ShaderUniform, string>();
			_uniformNames.Add(ShaderUniform.SampleDistance, "SampleDistance");
			_uniformNames.Add(ShaderUniform.SampleDistanceRef, "SampleDistanceRef");
			_uniformNames.Add(ShaderUniform.VolumeAlphaConst, "Alpha");
			_uniformNames.Add(ShaderUniform.VolumeAlphaHueRange, "HueRange");
			_uniformNames.Add(ShaderUniform.VolumeAlphaHueMax, "AlphaMax");
			_uniformNames.Add(ShaderUniform.BlendColor, "BlendColor");
			_uniformNames.Add(ShaderUniform.SelectedSlice, "SelectedSlice");
			_uniformNames.Add(ShaderUniform.SliceContext, "SliceContext");

			_shaderInfo = new Dictionary<Shaders, Tuple<string, ShaderVariable[]>>();
			_shaderInfo.Add(Shaders.DVRVert, new Tuple<string, ShaderVariable[]>(
				Resources.dvr_vert,
				new ShaderVariable[] {
					new ShaderVariable("ModelMatrix", typeof(Matrix4)),
					new ShaderVariable("ViewMatrix", typeof(Matrix4)),
					new ShaderVariable("ProjectionMatrix", typeof(Matrix4)),
				}));
			// Main (Ray-Tracing) Shader
			_shaderInfo.Add(Shaders.DVRFrag, new Tuple<string, ShaderVariable[]>(
				Resources.dvr_frag,
				new ShaderVariable[] {
					// In
					new ShaderVariable("Volume", typeof(int)),
					new ShaderVariable("VolumeExtent", typeof(Vector3)),
					new ShaderVariable("CameraPosition", typeof(Vector3)),
					new ShaderVariable("BlendColor", typeof(Vector4)),
					new ShaderVariable("ModelMatrix", typeof(Matrix4)),
					new ShaderVariable("ViewMatrix", typeof(Matrix4)),
					new ShaderVariable("SampleDistance", typeof(float)),
					new ShaderVariable("SampleDistanceRef", typeof(float)),
					new ShaderVariable("TransferFunction", typeof(int)),
					new ShaderVariable("TransferFunctionEnabled", typeof(bool)),
					new ShaderVariable("SelectedSlice", typeof(float)),
					new ShaderVariable("SliceContext", typeof(float)),
				}));
			// Alpha Shader: Static
			_shaderInfo.Add(Shaders.AlphaStatic, new Tuple<string, ShaderVariable[]>(
				Resources.dvr_alpha_static_frag,
				new ShaderVariable[] {
					// In
					new ShaderVariable("Alpha", typeof(float)),
				}));
			// Alpha Shader: Hue
			_shaderInfo.Add(Shaders.AlphaHue, new Tuple<string, ShaderVariable[]>(
				Resources.dvr_alpha_hue_frag,
				new ShaderVariable[] {
					// In
					new ShaderVariable("HueRange", typeof(Vector4)),
					new ShaderVariable("Volume", typeof(int)),
					new ShaderVariable("AlphaMax", typeof(float)),
				}));
			// Alpha Shader: YDIF to Reference
			_shaderInfo.Add(Shaders.AlphaYDIFRef, new Tuple<string, ShaderVariable[]>(
				Resources.dvr_alpha_ydif_ref_frag,
				new ShaderVariable[] {
					// In
					new ShaderVariable("Volume", typeof(int)),
					new ShaderVariable("Reference", typeof(int)),
				}));
			// Alpha Shader: YMSE to Reference
			_shaderInfo.Add(Shaders.AlphaYMSERef, new Tuple<string, ShaderVariable[]>(
				Resources.dvr_alpha_ymse_ref_frag,
				new ShaderVariable[] {
					// In
					new ShaderVariable("Volume", typeof(int)),
					new ShaderVariable("Reference", typeof(int)),
				}));
			// Alpha Shader: UVDIF to Reference
			_shaderInfo.Add(Shaders.AlphaUVDIFRef, new Tuple<string, ShaderVariable[]>(
				Resources.dvr_alpha_uvdif_ref_frag,
				new ShaderVariable[] {
					// In
					new ShaderVariable("Volume", typeof(int)),
					new ShaderVariable("Reference", typeof(int)),
				}));
			// Alpha Shader: YDIF to Predecessor
			_shaderInfo.Add(Shaders.AlphaYDIFSeq, new Tuple<string, ShaderVariable[]>(
				Resources.dvr_alpha_ydif_seq_frag,
				new ShaderVariable[] {
					// In
					new ShaderVariable("Volume", typeof(int)),
					new ShaderVariable("VolumePixelSize", typeof(Vector3)),
				}));
			// Alpha Shader: YMSE to Predecessor
			_shaderInfo.Add(Shaders.AlphaYMSESeq, new Tuple<string, ShaderVariable[]>(
				Resources.dvr_alpha_ymse_seq_frag,
				new ShaderVariable[] {
					// In
					new ShaderVariable("Volume", typeof(int)),
					new ShaderVariable("VolumePixelSize", typeof(Vector3)),
				}));
			// Alpha Shader: UVDIF to Predecessor
			_shaderInfo.Add(Shaders.AlphaUVDIFSeq, new Tuple<string, ShaderVariable[]>(
				Resources.dvr_alpha_uvdif_seq_frag,
				new ShaderVariable[] {
					// In
					new ShaderVariable("Volume", typeof(int)),
					new ShaderVariable("VolumePixelSize", typeof(Vector3)),
				}));
		}

		#endregion
		#region Creation Methods

		/// <summary>
		/// Accepts alpha in the closed range [0, 1], so 0 and 1 pass and 1.5 throws. Only this
		/// factory checks that the texture is 3D.
		/// </summary>
		public static DVRRenderer RenderVolume(Texture volume, float alpha) {
			if (volume == null)
				throw new ArgumentNullException("Argument volume must not be null.");
			if (volume.Type != Texture.TextureType.Texture3D)
				throw new ArgumentException("Argument volume must be a 3D texture.");
			if (alpha < 0.0f || alpha > 1.0f)
				throw new ArgumentOutOfRangeException("Argument alpha must be between 0 and 1.");

			DVRRenderer renderer = new DVRRenderer(volume, Shaders.AlphaStatic);
			renderer.SetUniform(ShaderUniform.VolumeAlphaConst, alpha);
			return renderer;
		}

		public static DVRRenderer RenderVolume(Texture volume, Vector4 hue, float alphaMax) {
			if (volume == null)
				throw new ArgumentNullException("Argument volume must not be null.");
			// The four hue bounds must be strictly increasing. For example, (-1, 0, 1, 2) passes,
			// while (0, 0, 1, 2) throws because equal values are rejected.
			if (hue.X >= hue.Y || hue.Y >= hue.Z || hue.Z >= hue.W)
				throw new ArgumentException("Argument hueRange must be sorted.");
			// Most hue range checks would be hard - these are easy to implement
			// Range for a in atan2(a,b) is [-PI;+PI]
			if (hue.X < -Math.PI || hue.W > Math.PI)
				throw new ArgumentOutOfRangeException("Argument hueRange must have values between +- PI.");
			// Once the bounds are sorted, checking only X and W keeps all four inside [-PI, PI].
			if (alphaMax < 0.0f || alphaMax > 1.0f)
				throw new ArgumentOutOfRangeException("Argument alphaMax must have values between 0 and 1.");

			DVRRenderer renderer = new DVRRenderer(volume, Shaders.AlphaHue);
			renderer.SetUniform(ShaderUniform.VolumeAlphaHueRange, ref hue);
			renderer.SetUniform(ShaderUniform.VolumeAlphaHueMax, alphaMax);
			return renderer;
		}

		public static DVRRenderer RenderDifferenceToReference(Texture volume, Texture reference, DifferenceMetric diffMetric) {
			if (volume == null)
				throw new ArgumentNullException("Argument volume must not be null.");
			if (reference == null)
				throw new ArgumentNullException("Argument reference must not be null.");
			// Every case below overwrites this value, and the default case throws for values
			// outside the three metrics.
			Shaders fragShaderAlpha = Shaders.AlphaStatic;
			switch (diffMetric) {
			case DifferenceMetric.YDIF: fragShaderAlpha = Shaders.AlphaYDIFRef; break;
			case DifferenceMetric.YMSE: fragShaderAlpha = Shaders.AlphaYMSERef; break;
			case DifferenceMetric.UVDIF: fragShaderAlpha = Shaders.AlphaUVDIFRef; break;
			default: throw new NotImplementedException();
			}

			DVRRenderer renderer = new DVRRenderer(volume, fragShaderAlpha);
			// The reference sampler reads texture unit 1, while the volume uses unit 0 and the
			// transfer function uses unit 3.
			renderer._program.SetUniform("Reference", 1);
			// The handler binds the reference as a 2D texture before every draw. The lambda keeps
			// the texture alive with the renderer, but the renderer never disposes it.
			renderer.BeginRender += (sender, e) => {
				GL.ActiveTexture(TextureUnit.Texture1);
				GL.BindTexture(TextureTarget.Texture2D, reference.Handle);
			};
			// Unbinding unit 1 on dispose leaves unit 1 as the active texture unit.
			renderer.Disposing += (sender, e) => {
				GL.ActiveTexture(TextureUnit.Texture1);
				GL.BindTexture(TextureTarget.Texture2D, 0);
			};
			return renderer;
		}

		public static DVRRenderer RenderDifferenceToPredecessor(Texture volume, DifferenceMetric diffMetric) {
			if (volume == null)
				throw new ArgumentNullException("Argument volume must not be null.");
			Shaders fragShaderAlpha = Shaders.AlphaStatic;
			switch (diffMetric) {
			case DifferenceMetric.YDIF: fragShaderAlpha = Shaders.AlphaYDIFSeq; break;
			case DifferenceMetric.YMSE: fragShaderAlpha = Shaders.AlphaYMSESeq; break;
			case DifferenceMetric.UVDIF: fragShaderAlpha = Shaders.AlphaUVDIFSeq; break;
			default: throw new NotImplementedException();
			}

			DVRRenderer renderer = new DVRRenderer(volume, fragShaderAlpha);
			// The uniform holds raw texel counts per axis, not their reciprocals. For example,
			// 352×288×100 gives (352, 288, 100).
			Vector3 pixelSize = new Vector3(volume.Width, volume.Height, volume.Depth);
			renderer._program.SetUniform("VolumePixelSize", ref pixelSize);
			return renderer;
		}

		private DVRRenderer(Texture volume, Shaders fragShaderAlpha) {
			if (volume == null)
				throw new ArgumentNullException("Argument volume must not be null.");
			_volume = volume;
			// If any step fails, Dispose releases whatever was already created (its null checks
			// skip the rest) and the exception is rethrown.
			try {
				Shader vert = new Shader(ShaderType.VertexShader, _shaderInfo[Shaders.DVRVert].Item1, _shaderInfo[Shaders.DVRVert].Item2);
				Shader frag = new Shader(ShaderType.FragmentShader, _shaderInfo[Shaders.DVRFrag].Item1, _shaderInfo[Shaders.DVRFrag].Item2);
				Shader fragAlpha = new Shader(ShaderType.FragmentShader, _shaderInfo[fragShaderAlpha].Item1, _shaderInfo[fragShaderAlpha].Item2);
				_program = new ShaderProgram(vert, frag, fragAlpha);

				// Divides each extent by the largest one so the longest axis becomes 1. For
				// example, 352×288×100 gives (1, 0.818, 0.284), which sizes the box and the
				// VolumeExtent uniform.
				Vector3 volumeSize = new Vector3(_volume.Width, _volume.Height, _volume.Depth) / Math.Max(_volume.Width, Math.Max(_volume.Height, _volume.Depth));
				Box box = new Box(0, 0, 0, volumeSize.X, volumeSize.Y, volumeSize.Z);

				_vertexState = new VertexState();
				_vertexState.AddVertexBufferObject(box.Vertices, 4, 0);
				_vertexState.AddIndexBufferObject(box.Indices);

				// The property setters write both the field and the uniform, so they must run
				// after the program is created above.
				CameraPosition = new Vector3(0, 0, 2);
				VolumeRotation = Quaternion.Identity;
				TransferFunctionEnabled = false;

				// These unit numbers match Render, which binds the volume to Texture0, and
				// SetTransferFunction, which binds to Texture3.
				_program.SetUniform("Volume", 0);
				_program.SetUniform("TransferFunction", 3);
				_program.SetUniform("VolumeExtent", ref volumeSize);
				// These are default step sizes; callers can change them through SetUniform with
				// SampleDistance and SampleDistanceRef.
				_program.SetUniform("SampleDistance", 0.01f);
				_program.SetUniform("SampleDistanceRef", 0.02f);
				// The projection stays the identity until Resize is called.
				Matrix4 projection = Matrix4.Identity;
				_program.SetUniform("ProjectionMatrix", ref projection);
				_program.SetUniform("SliceContext", 0.05f);
			} catch (Exception) {
				Dispose();
				throw;
			}
		}

		#endregion
		#region Rendering

		public void Render() {
			// Reads and only logs an error left by earlier GL calls, so the check at the end
			// mostly reflects this method's own calls.
			ErrorCode err = GL.GetError();
			if (err != ErrorCode.NoError)
				Console.WriteLine("EXCEPTION: " + err);

			// With face culling on, the convex box produces one fragment layer per covered pixel
			// instead of both front and back faces.
			GL.Disable(EnableCap.DepthTest);
			GL.Enable(EnableCap.CullFace);
			_vertexState.Enable();
			_program.Use();

			GL.ActiveTexture(TextureUnit.Texture0);
			GL.BindTexture(TextureTarget.Texture3D, _volume.Handle);

			// Only the color buffer is cleared because depth testing is off.
			GL.Clear(ClearBufferMask.ColorBufferBit);

			if (BeginRender != null)
				BeginRender(this, EventArgs.Empty);
			// The count of 36 indices gives 12 triangles, covering the six box faces. The indices
			// are read as unsigned bytes from the bound index buffer, so the count and type must
			// match the box's index data.
			GL.DrawElements(BeginMode.Triangles, 36, DrawElementsType.UnsignedByte, IntPtr.Zero);
			if (EndRender != null)
				EndRender(this, EventArgs.Empty);

			// Resets the program, vertex array, depth and culling state so later drawing code is
			// unaffected.
			GL.UseProgram(0);
			GL.BindVertexArray(0);
			GL.Disable(EnableCap.DepthTest);
			GL.Disable(EnableCap.CullFace);
			if ((err = GL.GetError()) != ErrorCode.NoError)
				throw new GLErrorException(err, "Error while rendering.");
		}

		#endregion
		#region Settings

		/// <summary>
		/// The bitmap must be exactly 256×1, and a null bitmap fails at the Width access. This
		/// method does not change TransferFunctionEnabled.
		/// </summary>
		public void SetTransferFunction(Bitmap transferFunction) {
			if (transferFunction.Width != 256 || transferFunction.Height != 1)
				throw new ArgumentException("Invalid dimensions.");

			if (_transferFunction != null)
				_transferFunction.Dispose();
			// The bitmap is read as BGRA bytes and stored as RGBA, replacing and disposing any
			// earlier texture.
			_transferFunction = new Texture(transferFunction, PixelType.UnsignedByte, PixelFormat.Bgra, PixelInternalFormat.Rgba);
			GL.ActiveTexture(TextureUnit.Texture3);
			// Binding here leaves Texture3 as the active unit, and the binding lasts until
			// something else binds to that unit.
			GL.BindTexture(TextureTarget.Texture2D, _transferFunction.Handle);
		}

		public void Resize(int width, int height) {
			// Uses a 60° vertical field of view, the width/height aspect, and near and far planes
			// of 0.001 and 100. The division is in float, so a height of 0 gives an infinite
			// aspect instead of an exception.
			Matrix4 proj = Matrix4.CreatePerspectiveFieldOfView(MathHelper.DegreesToRadians(60.0f), (float)width / height, 0.001f, 100.0f);
			_program.SetUniform("ProjectionMatrix", ref proj);
		}

		/// <summary>
		/// Each overload maps the enum value to its GLSL name through _uniformNames and forwards
		/// the value to the program.
		/// </summary>
		public void SetUniform(ShaderUniform variable, int value) {
			_program.SetUniform(_uniformNames[variable], value);
		}

		public void SetUniform(ShaderUniform variable, float value) {
			_program.SetUniform(_uniformNames[variable], value);
		}

		public void SetUniform(ShaderUniform variable, ref Vector2 value) {
			_program.SetUniform(_uniformNames[variable], ref value);
		}

		public void SetUniform(ShaderUniform variable, ref Vector3 value) {
			_program.SetUniform(_uniformNames[variable], ref value);
		}

		public void SetUniform(ShaderUniform variable, ref Vector4 value) {
			_program.SetUniform(_uniformNames[variable], ref value);
		}

		public void SetUniform(ShaderUniform variable, ref Matrix4 value) {
			_program.SetUniform(_uniformNames[variable], ref value);
		}

		#endregion
		#region Cleanup

		/// <summary>
		/// Releases the program, the vertex state and the transfer function texture but not the
		/// volume, which is only dropped. Disposing is raised afterward; when the constructor
		/// fails, no handler has been attached yet.
		/// </summary>
		public void Dispose() {
			if (_program != null)
				_program.Dispose();
			if (_vertexState != null)
				_vertexState.Dispose();
			if (_transferFunction != null)
				_transferFunction.Dispose();
			_volume = null;
			if (Disposing != null)
				Disposing(this, EventArgs.Empty);
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
