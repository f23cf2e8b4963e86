/*
 * Serves the jpg or png files of one folder as an indexed image source. The constructor collects
 * and sorts the paths and reads the first file once, which fixes the width, height and pixel
 * format that every later frame must match. The indexer loads a file on each call and rejects any
 * image that differs, handing a new Bitmap to the caller.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace VideoDVR
{
    sealed class ImageFolderSource : IImageSequenceSource, IDisposable
    {
        readonly string _path;
        readonly List<string> _files;
        readonly int _imageWidth;
        readonly int _imageHeight;
        readonly PixelFormat _imageFormat;

        public ImageFolderSource(string path)
        {
            if (!Directory.Exists(path))
                throw new ArgumentException("Directory does not exist.");
            
            _path = path;

            List<string> jpg = new List<string>();
            List<string> png = new List<string>();
            // Only the top folder is searched, and a folder holding both kinds is rejected, so one
            // sequence never mixes formats.
            foreach (var file in Directory.EnumerateFiles(path, "*.jpg")) { jpg.Add(file); }
            foreach (var file in Directory.EnumerateFiles(path, "*.png")) { png.Add(file); }

            if (jpg.Count > 0 && png.Count > 0)
                throw new ArgumentException("Directory contains both jpg and png files.");
            if (jpg.Count == 0 && png.Count == 0)
                throw new FileNotFoundException("Directory contains no jpg or png files.");

            _files = jpg.Count > 0 ? jpg : png;
            // Default string sorting compares character by character, so frame10 sorts before
            // frame2 and frame numbers need zero padding to keep their order.
            _files.Sort();
            // The first file is opened only to read its size and format, and it is disposed right
            // away so the file is not held open.
            using (var b = new Bitmap(_files[0]))
            {
                _imageWidth = b.Width;
                _imageHeight = b.Height;
                _imageFormat = b.PixelFormat;
            }
        }

        public string Source
        {
            get { return _path; }
        }

        public int NumImages
        {
            get { return _files.Count; }
        }

        public int FramesPerSecond
        {
            // A folder carries no frame rate, so this is always 0.
            get { return 0; }
        }

        public int ImageWidth
        {
            get { return _imageWidth; }
        }

        public int ImageHeight
        {
            get { return _imageHeight; }
        }

        public PixelFormat ImagePixelFormat
        {
            get { return _imageFormat; }
        }

        public Bitmap this[int index]
        {
            get
            {
                if (index < 0 || index >= NumImages)
                    throw new ArgumentOutOfRangeException();

                // Nothing is cached, and the returned Bitmap is never disposed here, so its
                // lifetime is the caller's to manage; a rejected one is disposed here.
                var bitmap = new Bitmap(_files[index]);
                try
                {
                    if (bitmap.Width != ImageWidth) throw new ApplicationException("Loaded image has an invalid with.");
                    if (bitmap.Height != ImageHeight) throw new ApplicationException("Loaded image has an invalid height.");
                    if (bitmap.PixelFormat != ImagePixelFormat) throw new ApplicationException("Loaded image has an invalid pixel format.");
                }
                catch (Exception) { bitmap.Dispose(); throw; }
                return bitmap;
            }
        }

        public void Dispose()
        {
            // Only the path list is cleared, so afterwards NumImages is 0 and every index throws
            // ArgumentOutOfRangeException.
            _files.Clear();
        }
    }
}
