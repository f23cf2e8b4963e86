/*
 * The main window: a GLControl under a ToolStrip. Opening a folder turns its frames into a 3D
 * texture, and each mode builds a new DVRRenderer for that texture, which takes over the rotation
 * and camera of the one it replaces and the state of the transfer function button. A mode whose
 * renderer cannot be built shows the error and leaves the previous rendering in place.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using HighGL;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using VideoDVR.Properties;

namespace VideoDVR
{
    public partial class MainWindow : Form
    {
        #region Private Variables

        /// <summary>
        /// Opacity of every sample in the static mode, per SampleDistanceRef.
        /// </summary>
        const float StaticAlpha = 0.2f;

        static readonly Dictionary<DVRRenderer.DifferenceMetric, DVRRenderer.Shaders> _referenceShaders =
            new Dictionary<DVRRenderer.DifferenceMetric, DVRRenderer.Shaders>
            {
                { DVRRenderer.DifferenceMetric.YDIF, DVRRenderer.Shaders.AlphaYDIFRef },
                { DVRRenderer.DifferenceMetric.YMSE, DVRRenderer.Shaders.AlphaYMSERef },
                { DVRRenderer.DifferenceMetric.UVDIF, DVRRenderer.Shaders.AlphaUVDIFRef },
            };

        static readonly Dictionary<DVRRenderer.DifferenceMetric, DVRRenderer.Shaders> _predecessorShaders =
            new Dictionary<DVRRenderer.DifferenceMetric, DVRRenderer.Shaders>
            {
                { DVRRenderer.DifferenceMetric.YDIF, DVRRenderer.Shaders.AlphaYDIFSeq },
                { DVRRenderer.DifferenceMetric.YMSE, DVRRenderer.Shaders.AlphaYMSESeq },
                { DVRRenderer.DifferenceMetric.UVDIF, DVRRenderer.Shaders.AlphaUVDIFSeq },
            };

        Texture _volume;
        Texture _reference;
        DVRRenderer _renderer;
        DVRRenderer.Shaders _mode;
        HueBasedTransparencyWindow _hueWindow;
        // The hue window's slider values, starting from its own defaults.
        int _hue = 180;
        int _hueRange = 45;
        int _hueAlpha = 100;
        // The hue range and maximum alpha of the renderer shown, which the graph uses too.
        Vector4 _hueRangeShown;
        float _hueAlphaShown;
        Point _mouse;

        #endregion

        #region Construction

        public MainWindow()
        {
            InitializeComponent();
            Icon = Resources.pictures;
        }

        #endregion

        #region Modes

        internal void OpenFolder(string path)
        {
            glControl.MakeCurrent();
            Texture volume;
            using (var source = new ImageFolderSource(path))
            {
                var sequence = new ImageSequence(source);
                volume = new Texture(sequence, source.ImageWidth, source.ImageHeight, sequence.NumImages);
            }

            Texture previous = _volume;
            _volume = volume;
            try
            {
                ShowStatic();
            }
            catch (Exception)
            {
                _volume = previous;
                volume.Dispose();
                throw;
            }
            if (previous != null)
                previous.Dispose();
            buttonStatic.Enabled = buttonHue.Enabled = buttonReference.Enabled =
                buttonPredecessor.Enabled = buttonTransfer.Enabled = true;
        }

        void ShowStatic()
        {
            SetRenderer(DVRRenderer.RenderVolume(_volume, StaticAlpha), DVRRenderer.Shaders.AlphaStatic);
        }

        /// <summary>
        /// The hue slider's 0 to 360 degrees become -PI to PI, and the range slider's degrees are
        /// the distance from the hue at which alpha falls to 0, with full alpha within half of it.
        /// </summary>
        internal void ShowHue()
        {
            float hue = MathHelper.DegreesToRadians(_hue - 180);
            float range = MathHelper.DegreesToRadians(_hueRange);
            var hueRange = new Vector4(hue - range, hue - range / 2, hue + range / 2, hue + range);
            float alphaMax = _hueAlpha / 100.0f;
            SetRenderer(DVRRenderer.RenderVolume(_volume, hueRange, alphaMax), DVRRenderer.Shaders.AlphaHue);
            _hueRangeShown = hueRange;
            _hueAlphaShown = alphaMax;
        }

        internal void ShowDifferenceToReference(string file, DVRRenderer.DifferenceMetric metric)
        {
            glControl.MakeCurrent();
            var reference = new Texture(new Bitmap(file));
            try
            {
                SetRenderer(DVRRenderer.RenderDifferenceToReference(_volume, reference, metric),
                    _referenceShaders[metric], reference);
            }
            catch (Exception)
            {
                reference.Dispose();
                throw;
            }
        }

        internal void ShowDifferenceToPredecessor(DVRRenderer.DifferenceMetric metric)
        {
            SetRenderer(DVRRenderer.RenderDifferenceToPredecessor(_volume, metric), _predecessorShaders[metric]);
        }

        /// <summary>
        /// Replaces the renderer shown. The reference texture lives as long as the renderer that
        /// samples it.
        /// </summary>
        void SetRenderer(DVRRenderer renderer, DVRRenderer.Shaders mode, Texture reference = null)
        {
            if (_renderer != null)
            {
                renderer.VolumeRotation = _renderer.VolumeRotation;
                renderer.CameraPosition = _renderer.CameraPosition;
                _renderer.Dispose();
            }
            if (_reference != null && _reference != reference)
                _reference.Dispose();
            _reference = reference;
            _renderer = renderer;
            _mode = mode;

            _renderer.SetTransferFunction(Resources.defaultTransfer);
            _renderer.TransferFunctionEnabled = buttonTransfer.Checked;
            _renderer.Resize(glControl.Width, glControl.Height);
            // Static alpha has one constant mean, so only the other modes offer the graph.
            buttonGraph.Enabled = mode != DVRRenderer.Shaders.AlphaStatic;
            glControl.Invalidate();
        }

        /// <summary>
        /// Shows an exception's message and goes on.
        /// </summary>
        void Try(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #endregion

        #region Statistics

        internal Half[] ComputeAlphaMeans()
        {
            glControl.MakeCurrent();
            // The statistics program disposes its shaders, so each computation gets a new one.
            var info = DVRRenderer.GetShaderInformation(_mode);
            var alphaShader = new Shader(ShaderType.FragmentShader, info.Item1, info.Item2);
            using (Texture means = Statistics.ComputeAlphaMean(_volume, alphaShader, SetAlphaUniforms))
                return Statistics.ToArray(means);
        }

        /// <summary>
        /// Sets the uniforms of the current mode that ComputeAlphaMean does not set itself.
        /// </summary>
        void SetAlphaUniforms(ShaderProgram program)
        {
            if (_mode == DVRRenderer.Shaders.AlphaHue)
            {
                program.SetUniform("HueRange", ref _hueRangeShown);
                program.SetUniform("AlphaMax", _hueAlphaShown);
            }
            else if (_referenceShaders.ContainsValue(_mode))
            {
                program.SetUniform("Reference", 1);
                GL.ActiveTexture(TextureUnit.Texture1);
                _reference.Bind();
                GL.ActiveTexture(TextureUnit.Texture0);
            }
        }

        internal void graph_SliceChanged(object sender, GraphWindow.GraphEventArgs e)
        {
            var blend = new Vector4(1.0f, 1.0f, 0.0f, 0.8f);
            _renderer.SetUniform(DVRRenderer.ShaderUniform.BlendColor, ref blend);
            _renderer.SetUniform(DVRRenderer.ShaderUniform.SelectedSlice,
                e.SliceNumber > 0 ? (e.SliceNumber - 0.5f) / _volume.Depth : -1.0f);
            glControl.Invalidate();
        }

        #endregion

        #region Event Handlers

        private void buttonOpen_Click(object sender, EventArgs e)
        {
            using (var dialog = new FolderBrowserDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    Try(() => OpenFolder(dialog.SelectedPath));
            }
        }

        private void buttonStatic_Click(object sender, EventArgs e)
        {
            Try(ShowStatic);
        }

        private void buttonHue_Click(object sender, EventArgs e)
        {
            if (_hueWindow == null || _hueWindow.IsDisposed)
            {
                _hueWindow = new HueBasedTransparencyWindow();
                _hueWindow.SliderChanged += hueWindow_SliderChanged;
            }
            _hueWindow.Show(this);
            Try(ShowHue);
        }

        internal void hueWindow_SliderChanged(object sender, HueBasedTransparencyWindow.SliderChangedEventArgs e)
        {
            if (e.Slider == HueBasedTransparencyWindow.SliderType.Hue)
                _hue = e.Value;
            else if (e.Slider == HueBasedTransparencyWindow.SliderType.Range)
                _hueRange = e.Value;
            else
                _hueAlpha = e.Value;
            Try(ShowHue);
        }

        private void itemReference_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog())
            {
                dialog.Filter = "Images (*.jpg, *.png)|*.jpg;*.png";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    Try(() => ShowDifferenceToReference(dialog.FileName,
                        (DVRRenderer.DifferenceMetric)((ToolStripItem)sender).Tag));
            }
        }

        private void itemPredecessor_Click(object sender, EventArgs e)
        {
            Try(() => ShowDifferenceToPredecessor((DVRRenderer.DifferenceMetric)((ToolStripItem)sender).Tag));
        }

        private void buttonTransfer_CheckedChanged(object sender, EventArgs e)
        {
            _renderer.TransferFunctionEnabled = buttonTransfer.Checked;
            glControl.Invalidate();
        }

        private void buttonGraph_Click(object sender, EventArgs e)
        {
            Try(() =>
            {
                var graph = new GraphWindow(ComputeAlphaMeans());
                graph.GraphTitle = "Mean alpha per frame";
                graph.XAxisCaption = "Frame";
                graph.YAxisCaption = "Mean alpha";
                graph.SliceChanged += graph_SliceChanged;
                graph.Show(this);
            });
        }

        private void glControl_Paint(object sender, PaintEventArgs e)
        {
            glControl.MakeCurrent();
            if (_renderer != null)
                _renderer.Render();
            else
                GL.Clear(ClearBufferMask.ColorBufferBit);
            glControl.SwapBuffers();
        }

        private void glControl_Resize(object sender, EventArgs e)
        {
            glControl.MakeCurrent();
            GL.Viewport(0, 0, glControl.Width, glControl.Height);
            if (_renderer != null)
                _renderer.Resize(glControl.Width, glControl.Height);
            glControl.Invalidate();
        }

        private void glControl_MouseDown(object sender, MouseEventArgs e)
        {
            _mouse = e.Location;
            glControl.Focus();
        }

        /// <summary>
        /// Dragging with the left button turns the volume about the view's vertical and
        /// horizontal axes.
        /// </summary>
        private void glControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (_renderer == null || e.Button != MouseButtons.Left)
                return;
            Quaternion turn = Quaternion.FromAxisAngle(Vector3.UnitY, (_mouse.X - e.X) * 0.01f) *
                Quaternion.FromAxisAngle(Vector3.UnitX, (_mouse.Y - e.Y) * 0.01f);
            _renderer.VolumeRotation = turn * _renderer.VolumeRotation;
            _mouse = e.Location;
            glControl.Invalidate();
        }

        /// <summary>
        /// Each notch of the wheel moves the camera a tenth of its distance towards or away from
        /// the volume.
        /// </summary>
        private void glControl_MouseWheel(object sender, MouseEventArgs e)
        {
            if (_renderer == null)
                return;
            _renderer.CameraPosition *= (float)Math.Pow(0.9, e.Delta / 120.0);
            glControl.Invalidate();
        }

        private void MainWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            glControl.MakeCurrent();
            GLObject.DisposeAll();
        }

        #endregion
    }
}
