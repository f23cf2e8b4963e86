using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using HighGL;
using Xunit;

namespace VideoDVR.Tests
{
    public class HighGLTests
    {
        [Fact]
        public void TextureReadBackKeepsEveryPixelAndRejectsAVolume()
        {
            var colours = new[] { Color.Red, Color.Lime, Color.Blue, Color.FromArgb(255, 10, 20, 30) };
            using (new GLContext())
            {
                var bitmap = new Bitmap(2, 2, PixelFormat.Format32bppArgb);
                for (int i = 0; i < 4; i++)
                    bitmap.SetPixel(i % 2, i / 2, colours[i]);
                var texture = new Texture(bitmap);

                using (Bitmap back = Texture.ToBitmap(texture, 32, PixelFormat.Format32bppArgb))
                {
                    // The bitmap must own its pixels: memory that the collector frees and hands on
                    // is overwritten here.
                    GC.Collect();
                    var garbage = new List<byte[]>();
                    for (int i = 0; i < 200000; i++)
                        garbage.Add(new byte[128]);
                    for (int i = 0; i < 4; i++)
                        Assert.Equal(colours[i].ToArgb(), back.GetPixel(i % 2, i / 2).ToArgb());
                }

                var volume = new Texture(new List<Bitmap> { new Bitmap(2, 2), new Bitmap(2, 2) }, 2, 2, 2);
                Assert.Throws<ArgumentException>(() => Texture.ToBitmap(volume, 32, PixelFormat.Format32bppArgb));
            }
        }
    }
}
