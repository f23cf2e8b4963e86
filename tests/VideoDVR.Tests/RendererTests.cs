/*
 * Tests the argument checks of DVRRenderer.RenderVolume and the mouse-click and paint handlers of
 * GraphWindow. The renderer checks run inside a hidden GLContext, which must exist before any
 * Texture is built and disposes every GL object when it ends. The private GraphWindow handlers are
 * found by reflection and called directly, so no form is ever shown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using HighGL;
using OpenTK;
using Xunit;

namespace VideoDVR.Tests
{
    public class RendererTests
    {
        [Fact]
        public void RenderVolumeRejectsInvalidArguments()
        {
            using (new GLContext())
            {
                var flat = new Texture(new Bitmap(4, 4));
                // A texture of depth 2 made from two 4 x 4 bitmaps, unlike the single-bitmap one
                // above.
                var volume = new Texture(new List<Bitmap> { new Bitmap(4, 4), new Bitmap(4, 4) }, 4, 4, 2);

                Assert.Throws<ArgumentNullException>(() => DVRRenderer.RenderVolume(null, 0.5f));
                // A flat texture is the wrong kind of texture, so RenderVolume rejects it with
                // ArgumentException rather than a range error.
                Assert.Throws<ArgumentException>(() => DVRRenderer.RenderVolume(flat, 0.5f));
                Assert.Throws<ArgumentOutOfRangeException>(() => DVRRenderer.RenderVolume(volume, 1.5f));

                // A range slider at 0 leaves the hue range unsorted; a hue near 0 or 360 degrees
                // leaves [-PI, PI].
                Assert.Throws<ArgumentException>(() => DVRRenderer.RenderVolume(volume, new Vector4(1, 1, 1, 1), 1));
                Assert.Throws<ArgumentOutOfRangeException>(() => DVRRenderer.RenderVolume(volume, new Vector4(-3.5f, -3, -2.5f, -2), 1));
                Assert.Throws<ArgumentOutOfRangeException>(() => DVRRenderer.RenderVolume(volume, new Vector4(2, 2.5f, 3, 3.5f), 1));
                // The hue vector here is sorted and lies within [-PI, PI], so only the scalar 1.5
                // is left to be rejected.
                Assert.Throws<ArgumentOutOfRangeException>(() => DVRRenderer.RenderVolume(volume, new Vector4(-1, 0, 1, 2), 1.5f));
            }
        }

        [Fact]
        public void GraphClickGivesTheFrameInsideTheGridAndZeroOutside()
        {
            // Ten means rising from 0.0 to 0.9, one for each frame.
            var means = new Half[10];
            for (int i = 0; i < means.Length; i++)
                means[i] = (Half)(i / 10.0f);
            using (var graph = new GraphWindow(means))
            {
                // -1 shows whether SliceChanged was raised at all.
                int slice = -1;
                graph.SliceChanged += (sender, e) => slice = e.SliceNumber;
                var click = typeof(GraphWindow).GetMethod("panelGraph_MouseClick",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

                // The grid starts 70 pixels in, and each of fewer than 200 frames is 2 pixels wide.
                click.Invoke(graph, new object[] { null, new MouseEventArgs(MouseButtons.Left, 1, 70 + 2 * 3 + 1, 100, 0) });
                // x = 77 lies 7 pixels past the grid's left edge, in the fourth 2-pixel column,
                // which is reported as 4.
                Assert.Equal(4, slice);
                click.Invoke(graph, new object[] { null, new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0) });
                // A click left of the grid reports slice 0.
                Assert.Equal(0, slice);
            }

            // A folder of one frame gives one mean, which is painted too.
            using (var graph = new GraphWindow(new[] { (Half)0.5f }))
            using (var bitmap = new Bitmap(graph.Width, graph.Height))
            using (var g = Graphics.FromImage(bitmap))
            {
                var paint = typeof(GraphWindow).GetMethod("panelGraph_Paint",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                // The test passes as long as painting a single mean raises no exception.
                paint.Invoke(graph, new object[] { null, new PaintEventArgs(g, new Rectangle(Point.Empty, bitmap.Size)) });
            }
        }
    }
}
