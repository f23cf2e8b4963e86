/*
 * Describes a disposable, indexable sequence of bitmaps that reports one common width, height,
 * pixel format, frame rate and image count.
 */
using System;

namespace VideoDVR
{
    interface IImageSequenceSource : IDisposable
    {
        string Source { get; }

        int NumImages { get; }

        int FramesPerSecond { get; }

        int ImageWidth { get; }

        int ImageHeight { get; }

        System.Drawing.Imaging.PixelFormat ImagePixelFormat { get; }

        System.Drawing.Bitmap this[int index] { get; }
    }
}
