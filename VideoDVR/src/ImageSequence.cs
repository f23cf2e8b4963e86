/*
 * Describes a range of frames from an image source, start to end inclusive with skip frames passed
 * over between each one returned, and enumerates it as bitmaps. The constructor checks the range
 * against the source's image count and precomputes NumImages. Each enumeration creates a fresh
 * enumerator that moves an index forward and asks the source for that frame only when Current is
 * read.
 */
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace VideoDVR
{
    sealed class ImageSequence : IEnumerable<Bitmap>
    {
        readonly int _start;
        readonly int _end;
        readonly int _skip;
        readonly IImageSequenceSource _source;

        public IImageSequenceSource Source { get { return _source; } }
        public int NumImages { get; private set; }

        public ImageSequence(
            IImageSequenceSource source,
            int start = 0,
            int end = 0,
            int skip = 0)
        {
            if (source == null)
                throw new System.ArgumentNullException("source must not be null.");

            // An end of 0 always means the last image of the source, so passing 0 never selects a
            // range that ends at frame 0.
            if (end == 0)
                end = source.NumImages - 1;

            if (skip < 0)
                throw new System.ArgumentOutOfRangeException("skip must be positive.");
            
            if (start < 0 || start > end)
                throw new System.ArgumentOutOfRangeException("start must be positive and <= end.");

            if (end < start || end > source.NumImages - 1)
                throw new System.ArgumentOutOfRangeException("end must be greater start and in range.");

            _source = source;

            _start = start;
            _end = end;
            _skip = skip;
            // Example: start 0, end 9, skip 1 gives 9 / 2 + 1 = 5, one count for each index the
            // enumerator visits: 0, 2, 4, 6, 8.
            NumImages = (_end - _start) / (1 + _skip) + 1;
        }

        public IEnumerator<Bitmap> GetEnumerator()
        {
            return new ImageSequenceEnumerator(_source, _start, _end, _skip);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Holds only an index, and no bitmap is kept, so Dispose has nothing to release.
        /// </summary>
        class ImageSequenceEnumerator : IEnumerator<Bitmap>
        {
            int _current;
            readonly int _start;
            readonly int _end;
            readonly int _skip;
            readonly IImageSequenceSource _source;

            public ImageSequenceEnumerator(
                IImageSequenceSource source,
                int start,
                int end,
                int skip = 0)
            {
                _current = start - 1 - skip; // Hack: MoveNext() starts with advancing _current.
                _start = start;
                _end = end;
                _skip = skip;
                _source = source;
            }

            public Bitmap Current
            {
                // Every read goes to the source indexer, and ImageFolderSource loads a new Bitmap
                // from its file on each call, so reading Current twice loads the frame twice.
                get { return _source[_current]; }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public bool MoveNext()
            {
                // Because _current begins 1 + skip before start, the first call lands on start.
                _current += 1 + _skip;
                if (_current > _end)
                {
                    _current = _end;
                    return false;
                }
                else
                    return true;
            }

            public void Reset()
            {
                _current = _start - 1 - _skip;
            }

            public void Dispose()
            { 
            }
        }
    }
}
