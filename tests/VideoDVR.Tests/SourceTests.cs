/*
 * Tests the frame-folder source, the frame sequence built on it, and a 3D texture loaded from that
 * sequence. Frames.Write writes 16 x 16 frames named frame00, frame01 and so on into a fresh
 * temporary folder, so no test sees another's files. The texture test needs a GLContext, and it
 * reads the uploaded pixels back to check that each frame landed in its own slice.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using HighGL;
using OpenTK.Graphics.OpenGL;
using Xunit;

namespace VideoDVR.Tests
{
    public class SourceTests
    {
        [Fact]
        public void FolderSourceRejectsMissingEmptyMixedAndOddFolders()
        {
            // A random folder name that has not been created yet.
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Assert.Throws<ArgumentException>(() => new ImageFolderSource(missing));

            Directory.CreateDirectory(missing);
            // The folder now exists but holds no frames.
            Assert.Throws<FileNotFoundException>(() => new ImageFolderSource(missing));

            string mixed = Frames.Write(".png", Color.Red);
            // This adds a JPEG frame next to a PNG frame, and mixing extensions is rejected.
            Frames.Save(Path.Combine(mixed, "frame01.jpg"), 16, Color.Red);
            Assert.Throws<ArgumentException>(() => new ImageFolderSource(mixed));

            string odd = Frames.Write(".png", Color.Red);
            // frame01 is 8 x 8 while frame00 is 16 x 16; the constructor still succeeds, and the
            // size mismatch only surfaces when frame 1 is read.
            Frames.Save(Path.Combine(odd, "frame01.png"), 8, Color.Red);
            using (var source = new ImageFolderSource(odd))
                Assert.Throws<ApplicationException>(() => source[1]);
        }

        [Fact]
        public void SequenceChecksItsRangeAndCountsWhatItEnumerates()
        {
            using (var source = new ImageFolderSource(Frames.Write(".png", Enumerable.Repeat(Color.Red, 10).ToArray())))
            {
                Assert.Throws<ArgumentNullException>(() => new ImageSequence(null));
                Assert.Throws<ArgumentOutOfRangeException>(() => new ImageSequence(source, skip: -1));
                // The first index is past the second.
                Assert.Throws<ArgumentOutOfRangeException>(() => new ImageSequence(source, 5, 3));
                // A ten-frame source rejects index 10.
                Assert.Throws<ArgumentOutOfRangeException>(() => new ImageSequence(source, 0, 10));

                foreach (int skip in new[] { 0, 1, 2, 3 })
                {
                    var sequence = new ImageSequence(source, 1, 9, skip);
                    // For every skip, NumImages must equal the number of frames the enumeration
                    // actually yields.
                    Assert.Equal(sequence.NumImages, sequence.ToList().Count);
                }
            }
        }

        [Fact]
        public void VolumeFromJpgFramesHoldsEachFrameInItsSlice()
        {
            // Four colours, so there are four slices; the last one mixes all three channels.
            var colours = new[] { Color.Red, Color.Lime, Color.Blue, Color.FromArgb(200, 120, 40) };
            using (new GLContext())
            using (var source = new ImageFolderSource(Frames.Write(".jpg", colours)))
            {
                var sequence = new ImageSequence(source);
                var volume = new Texture(sequence, source.ImageWidth, source.ImageHeight, sequence.NumImages);

                // This gives 4 bytes of RGBA for each of the 16 x 16 pixels in each slice.
                var data = new byte[16 * 16 * colours.Length * 4];
                volume.Bind();
                GL.GetTexImage(TextureTarget.Texture3D, 0, OpenTK.Graphics.OpenGL.PixelFormat.Rgba, PixelType.UnsignedByte, data);
                for (int slice = 0; slice < colours.Length; slice++)
                {
                    // This is the byte offset of pixel (8, 8) in the slice. For slice 2 it is (512
                    // + 128 + 8) * 4 = 2592.
                    int i = (slice * 16 * 16 + 8 * 16 + 8) * 4;
                    // JPEG is lossy, so each channel may differ from the written colour by up to
                    // 8.
                    Assert.InRange(data[i], colours[slice].R - 8, colours[slice].R + 8);
                    Assert.InRange(data[i + 1], colours[slice].G - 8, colours[slice].G + 8);
                    Assert.InRange(data[i + 2], colours[slice].B - 8, colours[slice].B + 8);
                }
            }
        }
    }
}
