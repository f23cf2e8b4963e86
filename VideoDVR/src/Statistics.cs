/*
 * Computes statistics over a 2D or 3D texture on the GPU. It renders one line across a framebuffer
 * that is one pixel high and tex.Depth pixels wide, so fragment shaders run once per depth slice
 * and write one half-float value per channel. Compute allocates the 1 to 4 channel target texture
 * and a temporary FBO, links the supplied fragment shaders with the shared vertex shader, lets a
 * callback set uniforms, then draws and returns the target wrapped in a Texture. ComputeAlphaMean
 * adds the alpha-mean shader and the volume uniforms before delegating to Compute. ToArray reads
 * such a result back into a flat array of Half values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using HighGL;

namespace VideoDVR
{
    public static class Statistics
    {
        #region Fields

        /// <summary>
        /// Shader sources come from the resources: _vs is linked into every program Compute builds,
        /// and _fsAlphaMean is linked only by ComputeAlphaMean.
        /// </summary>
        private static readonly string _vs = Properties.Resources.statistics_vert;
        private static readonly string _fsAlphaMean = Properties.Resources.statistics_alphamean_frag;

        // The vertex data is simple: 2 endpoints of a line for draw arrays.
        private static readonly float[] _vertices = new float[]
        {
             -1, 0,  0, 1,
              1, 0,  0, 1
        };

        // Our tex coords are edge cases: Our vertices draw two dots on the
        // left and right edge of the screen, in [0, 0.5[ and [0.5, 1] in X, respectively,
        // so if we only use one texture coord (0.5) for these dots, bilinear interpolation
        // shouldn't touch the value.
        // We have to use 0.5 because the pixel center is half a pixel off from edge.
        private static readonly float[] _texCoords = new float[]
        {
             0.0f,  0.5f,
             1.0f,  0.5f
        };

        #endregion

        #region Methods

        #region Compute alpha mean


        /// <summary>
        /// The result has one channel holding one value per depth slice of tex. alphaShader is
        /// linked into the same program as the alpha-mean shader. configureCallback runs after the
        /// volume uniforms are set, so it can add to or overwrite them.
        /// </summary>
        public static Texture ComputeAlphaMean(Texture tex, Shader alphaShader,
            Action<ShaderProgram> configureCallback)
        {
            if (tex == null || alphaShader == null)
                throw new ArgumentNullException();

            // A new alpha-mean shader object is built on every call, declaring VolumePixelSize as
            // a Vector3 uniform.
            Shader stat = new Shader(ShaderType.FragmentShader, _fsAlphaMean,
                new ShaderVariable("VolumePixelSize", typeof(Vector3)));

            return Compute(tex, 1, new Shader[] { stat, alphaShader },
                (program) =>
                    {
                        // Bind our volume textures.
                        // These are the same uniforms used by most of our previous rendering methods.
                        Vector3 volumePixelSize = new Vector3(tex.Width, tex.Height, tex.Depth);

                        // The sampler reads texture unit 0, which is where Compute binds tex
                        // before drawing.
                        program.SetUniform("Volume", 0);
                        program.SetUniform("VolumePixelSize", ref volumePixelSize);

                        configureCallback(program);
                    });
        }

        #endregion

        /// <summary>
        /// numValues (1 to 4) sets the channel count of the returned Depth x 1 half-float texture.
        /// fragmentShaders must be non-empty and contain only fragment shaders, and it is
        /// enumerated several times. The caller owns the returned texture.
        /// </summary>
        public static Texture Compute(Texture tex, int numValues,
            IEnumerable<Shader> fragmentShaders,
            Action<ShaderProgram> configureCallback)
        {
            if (tex == null || fragmentShaders == null || configureCallback == null)
                throw new ArgumentNullException();
            if (numValues < 1 || numValues > 4)
                throw new ArgumentOutOfRangeException("numValues out of range.");
            if (fragmentShaders.Count() == 0)
                throw new ArgumentException("Must pass at least one fragment shader.");
            if (!fragmentShaders.All((shader) => shader.Type == ShaderType.FragmentShader))
                throw new ArgumentException("All shaders must be fragment shaders.");

            // For example, numValues 2 selects Rg16f storage here and the Rg transfer format
            // below.
            var intFormat = PixelInternalFormat.R16f; // Half precision is enough for the computed values.
            if (numValues == 2)
                intFormat = PixelInternalFormat.Rg16f;
            else if (numValues == 3)
                intFormat = PixelInternalFormat.Rgb16f; // Needs GLSL 3.0
            else if (numValues == 4)
                intFormat = PixelInternalFormat.Rgba16f;

            #region PixelFormat

            PixelFormat pixFormat = PixelFormat.Red;
            if (numValues == 2)
                pixFormat = PixelFormat.Rg;
            else if (numValues == 3)
                pixFormat = PixelFormat.Rgb; // Needs GLSL 3.0
            else if (numValues == 4)
                pixFormat = PixelFormat.Rgba;

            #endregion

            int fbo = 0;
            int statTex = 0;
            VertexState state = null;
            ShaderProgram program = null;

            // Rejecting an error left over from earlier GL calls lets each later GetError check
            // blame only this method's own steps.
            var err = GL.GetError();
            if (err != ErrorCode.NoError)
                throw new GLErrorException(err);
            try
            {
                #region Setup rendering
                // Unit 0 is made active with nothing bound, so later binds start from a known
                // state.
                GL.ActiveTexture(TextureUnit.Texture0);
                GL.BindTexture(TextureTarget.Texture2D, 0);
                GL.BindTexture(TextureTarget.Texture3D, 0);
                GL.GenFramebuffers(1, out fbo);
                GL.BindFramebuffer(FramebufferTarget.Framebuffer, fbo);
                // Saves the caller's viewport; PopAttrib in finally restores it.
                GL.PushAttrib(AttribMask.ViewportBit);
                GL.Viewport(0, 0, tex.Depth, 1);  // We need as many output pixels as our input is deep.
                err = GL.GetError();
                if (err != ErrorCode.NoError)
                    throw new GLErrorException(err, "Error while initializing the FBO.");

                statTex = GL.GenTexture();
                err = GL.GetError();
                if (err != ErrorCode.NoError)
                    throw new GLErrorException(err, "Error while creating texture.");

                // Nearest filtering and clamping make each texel read back as stored, with no
                // blending between neighbouring slices' results.
                GL.BindTexture(TextureTarget.Texture2D, statTex);
                GL.TexParameter(TextureTarget.Texture2D,
                    TextureParameterName.TextureMinFilter, (int)All.Nearest);
                GL.TexParameter(TextureTarget.Texture2D,
                    TextureParameterName.TextureMagFilter, (int)All.Nearest);
                GL.TexParameter(TextureTarget.Texture2D,
                    TextureParameterName.TextureWrapS, (int)TextureWrapMode.Clamp);
                GL.TexParameter(TextureTarget.Texture2D,
                    TextureParameterName.TextureWrapT, (int)TextureWrapMode.Clamp);
                GL.TexParameter(TextureTarget.Texture2D,
                    TextureParameterName.TextureWrapR, (int)TextureWrapMode.Clamp);

                // Storage is allocated without initial data (IntPtr.Zero); its content comes only
                // from the draw.
                GL.TexImage2D(TextureTarget.Texture2D, 0, intFormat,
                    tex.Depth, 1, 0, pixFormat, PixelType.HalfFloat,
                    IntPtr.Zero);
                err = GL.GetError();
                if (err != ErrorCode.NoError)
                    throw new GLErrorException(err, "Error while configuring texture.");

                // The texture is unbound before it becomes the FBO's render target.
                GL.BindTexture(TextureTarget.Texture2D, 0);
                GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, FramebufferAttachment.ColorAttachment0,
                    TextureTarget.Texture2D, statTex, 0);
                err = GL.GetError();
                if (err != ErrorCode.NoError)
                    throw new GLErrorException(err, "Error while binding texture to fb.");

                // The vertex state holds both buffers while drawing and is disposed in finally.
                state = new VertexState();
                state.AddVertexBufferObject(_vertices, 4);      // Vertices are 4D.
                state.AddVertexBufferObject(_texCoords, 2, 1);  // Tex coords are only meaningful in second chunk.
                state.Enable();
                #endregion

                #region Setup shaders
                // The vertex shader is appended after the caller's fragment shaders and linked
                // into a new program on each call.
                var shaders = fragmentShaders.Concat(
                    new Shader[]
                    {
                        new Shader(ShaderType.VertexShader, _vs)
                    }).ToArray();
                program = new ShaderProgram(shaders);
                program.Use();
                err = GL.GetError();
                if (err != ErrorCode.NoError)
                    throw new GLErrorException(err, "Error while compiling/linking program.");
                #endregion

                // The callback runs after Use, so its SetUniform calls reach this program before
                // the draw.
                configureCallback(program);

                #region Prepare drawing
                // Binding happens on unit 0, which has been active since setup. Any type other
                // than Texture2D is bound as a 3D texture.
                if (tex.Type == Texture.TextureType.Texture2D)
                    GL.BindTexture(TextureTarget.Texture2D, tex.Handle);
                else
                    GL.BindTexture(TextureTarget.Texture3D, tex.Handle);
                err = GL.GetError();
                if (err != ErrorCode.NoError)
                    throw new GLErrorException(err, "Error while setting up render data.");
                #endregion

                #region Draw
                // Pixels the line does not cover keep the current clear color.
                GL.Clear(ClearBufferMask.ColorBufferBit);
                // Two vertices form one line from x = -1 to x = 1, covering every pixel of the
                // Depth x 1 viewport.
                GL.DrawArrays(BeginMode.Lines, 0, 2);
                err = GL.GetError();
                if (err != ErrorCode.NoError)
                    throw new GLErrorException(err, "Error while drawing.");
                #endregion

                #region Return texture
                // statTex is handed to the returned Texture and is not deleted on success.
                Texture result = new Texture(statTex, Texture.TextureType.Texture2D,
                    tex.Depth, 1, 1,
                    PixelType.HalfFloat, pixFormat, intFormat);
                #endregion

                return result;
            }
            catch (Exception)
            {
                // The texture is only handed on once the computation succeeded.
                GL.DeleteTexture(statTex);
                // Rethrowing keeps the original exception for the caller after the texture is
                // released.
                throw;
            }
            finally
            {
                #region Clean-up
                // finally runs on both success and failure; state and program are still null if
                // setup failed before they were created.
                if (state != null)
                    state.Dispose();
                if (program != null)
                    program.Dispose();

                // The default framebuffer is rebound before the temporary FBO is deleted.
                GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
                GL.DeleteFramebuffers(1, ref fbo);
                // Cleanup left over OpenGL-State
                GL.DrawBuffer(DrawBufferMode.Back);
                GL.PopAttrib();

                GL.ActiveTexture(TextureUnit.Texture0);
                GL.BindTexture(TextureTarget.Texture2D, 0);

                // Clean-up errors are only printed, so they neither replace an exception from the
                // try block nor discard a computed result.
                err = GL.GetError();
                if (err != ErrorCode.NoError)
                    System.Console.WriteLine("Error while cleaning up after statistics computation.");
                #endregion
            }

        }

        /// <summary>
        /// Expects a texture created by Compute. It returns Width * Height * channels values,
        /// interleaved per pixel; for example, a depth-64 Rg16f result gives 128 Half values, two
        /// per slice.
        /// </summary>
        public static Half[] ToArray(Texture statistics)
        {
            if (statistics == null)
                throw new ArgumentNullException();
            if (statistics.Type != Texture.TextureType.Texture2D)
                throw new ArgumentException("Only 2D textures are supported.");

            int numChannels = 0;
            // The channel count is derived from the internal format, and any format Compute does
            // not produce is rejected.
            switch (statistics.PixelInternalFormat)
            {
                case PixelInternalFormat.R16f:
                    numChannels = 1;
                    break;
                case PixelInternalFormat.Rg16f:
                    numChannels = 2;
                    break;
                case PixelInternalFormat.Rgb16f:
                    numChannels = 3;
                    break;
                case PixelInternalFormat.Rgba16f:
                    numChannels = 4;
                    break;
                default:
                    throw new InvalidOperationException("Method only supports textures generated by this class.");
            }

            // Each half-float channel takes 2 bytes.
            var data = new byte[statistics.Width * statistics.Height * 2 * numChannels];

            // The texture is bound on whatever texture unit is currently active.
            GL.BindTexture(TextureTarget.Texture2D, statistics.Handle);
            GL.GetTexImage<byte>(TextureTarget.Texture2D, 0,
                statistics.PixelFormat, statistics.PixelType,
                data);

            // One Half is produced for every 2 bytes read.
            var result = new Half[data.Length / 2];

            Console.WriteLine("texdata: " + data.Length +
                " result: " + result.Length);

            // One 2-byte buffer is reused for every value.
            var tempBuffer = new byte[2];
            int destOffset = 0;
            // destOffset is the read position in data, always 2 * i; each pair of bytes becomes
            // one Half.
            for (int i = 0; i < result.Length; i++)
            {
                // Converting the byte-array to an array of half.
                // ToHalf() would wrongly assume any joint sequence of bytes to contain the packed half.
                Array.Copy(data, destOffset, tempBuffer, 0, 2);
                result[i] = Half.FromBytes(tempBuffer, 0);
                destOffset += 2;
            }
            // The binding is cleared so the read leaves no texture bound on the active unit.
            GL.BindTexture(TextureTarget.Texture2D, 0);
            return result;
        }

        #endregion
    }
}
