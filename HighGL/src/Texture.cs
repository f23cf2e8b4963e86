/*
 * Wraps an OpenGL texture name together with its size, dimensionality and pixel formats. A texture
 * comes from one of three places: an existing handle it adopts, a single bitmap uploaded as a 2D
 * texture, or a sequence of bitmaps. For a sequence, each bitmap is drawn into one slice of a 3D
 * volume through a temporary framebuffer, shader program and full-screen quad. The volume path
 * calls the 2D constructor once per slice, so both paths share the same upload and flipping rules.
 * The properties refuse access once the object is disposed, and ToBitmap reads a 2D texture back
 * into a new bitmap, undoing the upload flip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using OpenTK.Graphics;
using System.Drawing;

namespace HighGL
{
    /// <summary>
    /// Handle, Error and Disposed come from GLObject; this class adds the metadata needed to bind,
    /// read back and delete the texture.
    /// </summary>
    public class Texture : GLObject
    {
        #region Constructors

        /// <summary>
        /// Adopts an existing GL texture name without any GL calls or validation; Dispose will
        /// still delete that handle, so the object takes over its lifetime.
        /// </summary>
        public Texture(int handle, Texture.TextureType textureType, int width, int height, int depth, PixelType pixelType, PixelFormat pixelFormat, PixelInternalFormat pixelInternalFormat)
        {
            this.Handle = handle;
            this._type = textureType;
            this._width = width;
            this._height = height;
            this._depth = depth;
            this._pixelType = pixelType;
            this._pixelFormat = pixelFormat;
            this._pixelInternalFormat = pixelInternalFormat;
        }

        /// <summary>
        /// The caller's bitmap is flipped in place and then disposed in the finally block, so it
        /// cannot be reused after this constructor, whether the upload succeeds or fails.
        /// </summary>
        public Texture(Bitmap source, PixelType pixelType = PixelType.UnsignedByte,
            PixelFormat pixelFormat = PixelFormat.Bgra,
            PixelInternalFormat pixelInternalFormat = PixelInternalFormat.Rgba)
        {
            if (source == null)
                throw new ArgumentNullException("source must not be null.");

            // Rotate180FlipX amounts to a vertical flip; bitmap rows start at the top while GL
            // texture rows start at the bottom, so the image is stored upright in texture space.
            source.RotateFlip(RotateFlipType.Rotate180FlipX);

            this._type = TextureType.Texture2D;
            this._width = source.Width;
            this._height = source.Height;
            this._depth = 1;
            this._pixelType = pixelType;
            this._pixelFormat = pixelFormat;
            this._pixelInternalFormat = pixelInternalFormat;

            try
            {
                // Generate storage and create a texture.
                this.Handle = GL.GenTexture();
                // The code stores the error code in the inherited Error field before throwing, so
                // it stays readable after the failure.
                if ((this.Error = GL.GetError()) != ErrorCode.NoError)
                    throw new GLErrorException(this.Error, "Error while creating texture.");

                // Bind the texture and set its properties
                GL.BindTexture(TextureTarget.Texture2D, this.Handle);

                // Default values.
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)All.Linear);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)All.Linear);
                // Default values.
                GL.TexParameter(TextureTarget.Texture2D,
                    TextureParameterName.TextureWrapS, (int)All.Repeat);
                GL.TexParameter(TextureTarget.Texture2D,
                    TextureParameterName.TextureWrapT, (int)All.Repeat);

                // Get data access to the image
                System.Drawing.Imaging.BitmapData bitmapData = source.LockBits(
                    new Rectangle(0, 0, source.Width, source.Height), 
                    System.Drawing.Imaging.ImageLockMode.ReadOnly, 
                    System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                // LockBits with Format32bppArgb yields 4 bytes per pixel in B,G,R,A memory order
                // with a stride of exactly width*4, which matches the Bgra/UnsignedByte defaults;
                // other format or type arguments make GL read the same buffer differently.
                GL.TexImage2D(TextureTarget.Texture2D, 0, this._pixelInternalFormat,
                    this._width, this._height, 0, this._pixelFormat, this._pixelType, bitmapData.Scan0);

                // This error check comes after the unbind, but it also catches failures from
                // TexParameter and TexImage2D, because GetError reports flags raised since the
                // previous call.
                GL.BindTexture(TextureTarget.Texture2D, 0);

                if ((this.Error = GL.GetError()) != ErrorCode.NoError)
                    throw new GLErrorException(this.Error, "Error while transfering texture data.");
            }
            catch (Exception)
            {
                // Dispose deletes any texture already generated, and the bare throw keeps the
                // original exception and stack trace.
                this.Dispose();
                throw;
            }
            finally
            {
                source.Dispose();
            }
        }

        /// <summary>
        /// Builds a 3D texture whose slices are rendered from the bitmaps in order; depth must
        /// equal the number of bitmaps.
        /// </summary>
        public Texture(IEnumerable<Bitmap> source, int width, int height, int depth,
            double resample = 1.0,
            PixelType pixelType = PixelType.UnsignedByte,
            PixelFormat pixelFormat = PixelFormat.Bgra,
            PixelInternalFormat pixelInternalFormat = PixelInternalFormat.Rgba)
        {
            if (source == null)
                throw new ArgumentNullException("source must not be null.");
            // Width and height are divided by resample, so 1.0 keeps the size and 5.0 shrinks each
            // axis to a fifth.
            if (resample < 1.0 || resample > 5.0)
                throw new ArgumentOutOfRangeException("resample must be between 1 and 5.");
            // Resampling
            width = (int)(width / resample);
            // Example: width 512 with resample 1.5 gives 341.33, truncated to 341; bitmaps are not
            // rescaled beforehand, and the quad draw stretches each one onto the smaller viewport.
            height = (int)(height / resample);


            #region Initialization
            this._type = TextureType.Texture3D;
            this._width = width;
            this._height = height;
            this._depth = depth;
            this._pixelType = pixelType;
            this._pixelFormat = pixelFormat;
            this._pixelInternalFormat = pixelInternalFormat;
            #endregion

            // Initialize an FBO to render onto the volume texture.
            int fbo = 0;
            // These start as null so the finally block can tell whether they were created before a
            // failure.
            ShaderProgram program = null;
            VertexState vao = null;
            try
            {
                // Create the framebuffer object.
                GL.GenFramebuffers(1, out fbo);
                GL.BindFramebuffer(FramebufferTarget.Framebuffer, fbo);
                // The saved viewport is restored by PopAttrib in the finally block; the viewport
                // is then set to the volume's width and height so the quad covers a whole slice.
                GL.PushAttrib(AttribMask.ViewportBit);  // Save the current viewport.
                GL.Viewport(0, 0, width, height);

                // Check for errors
                if ((this.Error = GL.GetError()) != ErrorCode.NoError)
                    throw new GLErrorException(this.Error, "Error while initializing the FBO.");

                // Create storage for the target volume
                this.Handle = GL.GenTexture();
                // Check for errors.
                if ((this.Error = GL.GetError()) != ErrorCode.NoError)
                    throw new GLErrorException(this.Error, "Error while creating texture.");

                // Set its properties.
                GL.BindTexture(TextureTarget.Texture3D, this.Handle);

                // Default values.
                GL.TexParameter(TextureTarget.Texture3D,
                    TextureParameterName.TextureMinFilter, (int)All.Linear);
                GL.TexParameter(TextureTarget.Texture3D,
                    TextureParameterName.TextureMagFilter, (int)All.Linear);
                GL.TexParameter(TextureTarget.Texture3D,
                    TextureParameterName.TextureWrapS, (int)All.Repeat);
                GL.TexParameter(TextureTarget.Texture3D,
                    TextureParameterName.TextureWrapT, (int)All.Repeat);
                GL.TexParameter(TextureTarget.Texture3D,
                    TextureParameterName.TextureWrapR, (int)All.Repeat);
                // Initialize the storage for the volume texture.
                GL.TexImage3D(TextureTarget.Texture3D, 0, this._pixelInternalFormat,
                    width, height, depth, 0,
                    this._pixelFormat, this._pixelType, IntPtr.Zero);

                // Check for errors
                if ((this.Error = GL.GetError()) != ErrorCode.NoError)
                    throw new GLErrorException(this.Error, "Error while initializing texture.");

                // The volume is unbound before slices are drawn; it is reached only through the
                // framebuffer attachment from here on.
                GL.BindTexture(TextureTarget.Texture3D, 0);

                // Prepare a state for the texture quad.
                vao = new VertexState();
                // Positions have 4 components at attribute location 0 and texture coordinates have
                // 2 at location 1, matching the layout qualifiers in vertexShaderSource.
                vao.AddVertexBufferObject(quadVertices, 4, 0);
                vao.AddVertexBufferObject(quadTexCoords, 2, 1);
                vao.Enable();
                // Prepare a shader program for rendering the texture quad.
                Shader vertexShader = new Shader(ShaderType.VertexShader, vertexShaderSource, null);
                Shader fragmentShader = new Shader(ShaderType.FragmentShader, fragmentShaderSource, new ShaderVariable[]{            
                    new ShaderVariable("Texture", typeof(int), 0)
                });
                program = new ShaderProgram(new Shader[] { vertexShader, fragmentShader });
                // The sampler reads texture unit 0, while the per-slice bind below targets
                // whichever unit is active.
                program.SetUniform("Texture", 0);
                program.Use();

                // Render each slice.
                int slice = 0;
                // Each bitmap is attached as the slice whose index equals its position in the
                // sequence.
                foreach (var bitmap in source)
                {
                    // Set the focused texture slice as the attachment zero of the FBO.
                    GL.FramebufferTexture3D(FramebufferTarget.Framebuffer,
                        FramebufferAttachment.ColorAttachment0,
                        TextureTarget.Texture3D, this.Handle, 0, slice);

                    // Read the current image into a temporary texture.
                    using (var tex = new Texture(bitmap, PixelType.UnsignedByte,
                        PixelFormat.Bgra, PixelInternalFormat.Rgba))
                    {
                        // Clean the current slice
                        GL.Clear(ClearBufferMask.ColorBufferBit);
                        // The temporary 2D texture, which also disposes the bitmap, is bound for
                        // the draw and deleted when the using block ends.
                        GL.BindTexture(TextureTarget.Texture2D, tex.Handle);
                        // Render a quad to that slice.
                        GL.DrawArrays(BeginMode.Quads, 0, 4);
                    }
                    // Check for errors.
                    if ((this.Error = GL.GetError()) != ErrorCode.NoError)
                        throw new GLErrorException(this.Error, "Error while reading image into volume.");

                    // Advance to the next slice.
                    slice++;
                }
                // Example: depth 10 with 9 bitmaps leaves slice at 9, so this throws; the catch
                // below then disposes the partly filled volume.
                if (slice != depth)
                    throw new ArgumentException("Argument depth did not match the actual number of slices.");
            }
            catch (Exception)
            {
                // This catch also handles the ArgumentException from the slice-count check, so no
                // half-built texture survives.
                this.Dispose();
                throw;
            }
            finally
            {
                // Rebind back to the main frame buffer.
                GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
                // If GenFramebuffers never ran, fbo is still 0, and GL silently ignores deleting
                // name 0.
                GL.DeleteFramebuffers(1, ref fbo);
                // Drawing goes back to the default framebuffer's back buffer, because the FBO that
                // held the draw target has been deleted.
                GL.DrawBuffer(DrawBufferMode.Back);
                // Pairs with the PushAttrib call above and restores the caller's viewport.
                GL.PopAttrib();

                // Only the program and vertex state are released here; the volume texture stays
                // alive on success.
                if (program != null)
                    program.Dispose();
                if (vao != null)
                    vao.Dispose();
            }
        }

        #endregion

        #region Constants
        /// <summary>
        /// Four clip-space corners with w = 1, listed counter-clockwise, so one quad fills the
        /// whole viewport.
        /// </summary>
        private static readonly float[] quadVertices = new float[] {
            -1.0f, -1.0f, 0, 1,
             1.0f, -1.0f, 0, 1,
             1.0f,  1.0f, 0, 1,
            -1.0f,  1.0f, 0, 1
        };

        /// <summary>
        /// Each pair matches the corner at the same position in quadVertices, so (0,0) samples the
        /// bottom-left of the flipped bitmap and the slice comes out upright.
        /// </summary>
        private static readonly float[] quadTexCoords = new float[] {
            0.0f,  0.0f,
            1.0f,  0.0f,
            1.0f,  1.0f,
            0.0f,  1.0f
        };

        /// <summary>
        /// Passes positions straight through and forwards texture coordinates to the fragment
        /// stage.
        /// </summary>
        private const string vertexShaderSource =
            "#version 330\n" +
            "layout(location=0) in vec4 in_Position;\n" +
            "layout(location=1) in vec2 in_TexCoord;\n" +
            "out vec2 ex_TexCoord;\n" + 
            "void main(void)\n" +
            "{\n" +
            "   gl_Position = in_Position;\n" +
            "   ex_TexCoord = in_TexCoord;\n" +
            "}\n";
        
        /// <summary>
        /// Copies the sampled 2D texel into the bound framebuffer slice unchanged.
        /// </summary>
        private const string fragmentShaderSource =
            "#version 330\n" +
            "in vec2 ex_TexCoord;\n" +
            "out vec4 out_Color;\n" + 
            "uniform sampler2D Texture;\n" +
            "void main(void)\n" +
            "{\n" +
            "   out_Color = texture(Texture, ex_TexCoord);\n" +
            "}\n";
        #endregion

        #region Fields
        /// <summary>
        /// The three dimensions are set to 0 by Dispose.
        /// </summary>
        private int _width;
        private int _height;
        private int _depth;

        /// <summary>
        /// Bind and Dispose use this value to choose between the 2D and 3D binding targets.
        /// </summary>
        public enum TextureType
        {
            Texture2D = 0,
            Texture3D = 1
        }

        private TextureType _type;

        private PixelType _pixelType;

        private PixelFormat _pixelFormat;

        private PixelInternalFormat _pixelInternalFormat;

        #endregion

        #region Properties

        /// <summary>
        /// This getter and every getter below throw ObjectDisposedException after disposal instead
        /// of returning the zeroed fields.
        /// </summary>
        public int Width
        {
            get
            {
                if (this.Disposed)
                    throw new ObjectDisposedException("Resource was disposed.");
                return this._width;
            }
        }

        public int Height
        {
            get
            {
                if (this.Disposed)
                    throw new ObjectDisposedException("Resource was disposed.");
                return this._height;
            }
        }

        public int Depth
        {
            get
            {
                if (this.Disposed)
                    throw new ObjectDisposedException("Resource was disposed.");
                return this._depth;
            }
        }

        public TextureType Type
        {
            get
            {
                if (this.Disposed)
                    throw new ObjectDisposedException("Resource was disposed.");
                return this._type;
            }
        }

        public PixelType PixelType
        {
            get
            {
                if (this.Disposed)
                    throw new ObjectDisposedException("Resource was disposed.");
                return this._pixelType;
            }
        }

        public PixelFormat PixelFormat
        {
            get
            {
                if (this.Disposed)
                    throw new ObjectDisposedException("Resource was disposed.");
                return this._pixelFormat;
            }
        }

        public PixelInternalFormat PixelInternalFormat
        {
            get
            {
                if (this.Disposed)
                    throw new ObjectDisposedException("Resource was disposed.");
                return this._pixelInternalFormat;
            }
        }

        #endregion
        #region Methods
        /// <summary>
        /// bpp is in bits; example: a 256x128 texture at 32 bpp needs 256*128*32/8 = 131072 bytes.
        /// bpp and bitmapFormat must agree with the texture's own format and type, such as 32 and
        /// Format32bppArgb for the Bgra/UnsignedByte defaults.
        /// </summary>
        public static Bitmap ToBitmap(Texture texture, int bpp, System.Drawing.Imaging.PixelFormat bitmapFormat)
        {
            if (texture == null)
                throw new ArgumentNullException();
            if (texture.Type != TextureType.Texture2D)
                throw new ArgumentException("Only 2D textures are supported.");

            // Read the texture data back from the GPU; bpp is in bits per pixel.
            byte[] data = new byte[texture.Width * texture.Height * bpp / 8];
            // The texture stays bound on the active unit after this method returns.
            GL.BindTexture(TextureTarget.Texture2D, texture.Handle);
            GL.GetTexImage<byte>(TextureTarget.Texture2D, 0, texture.PixelFormat, texture.PixelType, data);

            // Copy the data into a bitmap that owns its memory.
            Bitmap bitmap = new Bitmap(texture.Width, texture.Height, bitmapFormat);
            System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(
                new Rectangle(0, 0, texture.Width, texture.Height),
                System.Drawing.Imaging.ImageLockMode.WriteOnly, bitmapFormat);
            // The byte array is copied as one block, so the bitmap rows must be packed with no
            // padding between them.
            System.Runtime.InteropServices.Marshal.Copy(data, 0, bitmapData.Scan0, data.Length);
            bitmap.UnlockBits(bitmapData);
            // Reverses the vertical flip applied on upload, so the first row of the result is the
            // top of the image.
            bitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
            return bitmap;
        }

        /// <summary>
        /// Binds to the currently active texture unit, using the target that matches the texture's
        /// type.
        /// </summary>
        public void Bind()
        {
            if (this.Disposed)
                throw new ObjectDisposedException("Resource was disposed.");
            TextureTarget target = this.Type == TextureType.Texture2D ? TextureTarget.Texture2D : TextureTarget.Texture3D;
            GL.BindTexture(target, this.Handle);
        }

        /// <summary>
        /// The early return lets a second Dispose call skip deleting the handle again and skip the
        /// Type getter's disposal check.
        /// </summary>
        public override void Dispose()
        {
            if (this.Disposed)
                return;
            // unbind texture from the TCU.
            TextureTarget target = this.Type == TextureType.Texture2D ? TextureTarget.Texture2D : TextureTarget.Texture3D;
            // Binding 0 clears whatever texture is bound to this target on the active unit, which
            // may not be this one.
            GL.BindTexture(target, 0);

            GL.DeleteTexture(this.Handle);

            // Clear all data to mark that it was disposed. 
            this._width = 0;
            this._height = 0;
            this._depth = 0;
            base.Dispose();
        }

        #endregion
    }
}
