using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using HighGL;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using Xunit;

// Every GL test makes its own context current on its thread, so no two may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VideoDVR.Tests
{
    static class Frames
    {
        /// <summary>
        /// Writes one 16 x 16 frame per colour into a new folder and returns the folder.
        /// </summary>
        public static string Write(string extension, params Color[] colours)
        {
            return Write(extension, colours.Select(c => new[] { c }).ToArray());
        }

        /// <summary>
        /// Writes one 16 x 16 frame per array, split into as many vertical bands as the array has
        /// colours, left to right.
        /// </summary>
        public static string Write(string extension, params Color[][] frames)
        {
            string folder = Path.Combine(Path.GetTempPath(), "videodvr-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            for (int i = 0; i < frames.Length; i++)
                Save(Path.Combine(folder, "frame" + i.ToString("00") + extension), 16, frames[i]);
            return folder;
        }

        public static void Save(string file, int size, params Color[] bands)
        {
            using (var bitmap = new Bitmap(size, size, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            {
                for (int x = 0; x < size; x++)
                    for (int y = 0; y < size; y++)
                        bitmap.SetPixel(x, y, bands[x * bands.Length / size]);
                bitmap.Save(file, file.EndsWith(".jpg") ? ImageFormat.Jpeg : ImageFormat.Png);
            }
        }
    }

    /// <summary>
    /// A GLControl that is never shown, whose OpenGL context is current on the test's thread
    /// until disposed.
    /// </summary>
    sealed class GLContext : IDisposable
    {
        readonly GLControl _control = new GLControl();

        public GLContext()
        {
            _control.CreateControl();
            _control.MakeCurrent();
        }

        public void Dispose()
        {
            GLObject.DisposeAll();
            _control.Dispose();
        }
    }

    static class Window
    {
        /// <summary>
        /// Runs a test on a shown MainWindow and closes it, which disposes its GL objects.
        /// </summary>
        public static void Run(Action<MainWindow> test)
        {
            var window = new MainWindow();
            window.Show();
            try
            {
                test(window);
            }
            finally
            {
                window.Close();
            }
        }

        public static Color Pixel(MainWindow window, double x, double y)
        {
            return Pixels(window, x, y, 0, 0)[0];
        }

        /// <summary>
        /// Repaints the window and reads the view's pixels in a rectangle (at least one pixel)
        /// given in fractions of its width and height, from the back buffer, which Mesa keeps
        /// after a swap (the front one of a window that no window manager has mapped is undefined).
        /// </summary>
        public static Color[] Pixels(MainWindow window, double x, double y, double width, double height)
        {
            window.Refresh();
            System.Windows.Forms.Application.DoEvents();
            var viewport = new int[4];
            GL.GetInteger(GetPName.Viewport, viewport);
            int columns = Math.Max(1, (int)(viewport[2] * width)), rows = Math.Max(1, (int)(viewport[3] * height));
            var rgba = new byte[columns * rows * 4];
            GL.ReadBuffer(ReadBufferMode.Back);
            GL.ReadPixels((int)(viewport[2] * x), (int)(viewport[3] * y), columns, rows,
                OpenTK.Graphics.OpenGL.PixelFormat.Rgba, PixelType.UnsignedByte, rgba);
            return Enumerable.Range(0, columns * rows)
                .Select(i => Color.FromArgb(rgba[4 * i], rgba[4 * i + 1], rgba[4 * i + 2])).ToArray();
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }
    }
}
