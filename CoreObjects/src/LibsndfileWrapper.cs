using System;
using System.Runtime.InteropServices;

namespace Wavelet_Tracker {
    /// <summary>
    /// Calls into libsndfile (libsndfile.so.1) to read and write sound files.
    /// </summary>
    public static class LibsndfileWrapper {
        /// <summary>
        /// The library is loaded by this exact file name, which must resolve at run time.
        /// </summary>
        private const string lib = "libsndfile.so.1";

        public const int SFM_READ = 0x10;
        public const int SFM_WRITE = 0x20;
        /// <summary>
        /// Formats combine by OR: SF_FORMAT_WAV | SF_FORMAT_PCM_16 gives 16-bit WAV.
        /// </summary>
        public const int SF_FORMAT_WAV = 0x010000;
        public const int SF_FORMAT_PCM_16 = 0x0002;

        [StructLayout(LayoutKind.Sequential)]
        public struct SF_INFO {
            /// <summary>
            /// Field order and widths must match libsndfile's SF_INFO. frames is 64-bit to match
            /// sf_count_t.
            /// </summary>
            public long frames;
            public int samplerate;
            public int channels;
            public int format;
            public int sections;
            public int seekable;
        }

        [DllImport(lib)]
        public static extern IntPtr sf_open(string path, int mode, ref SF_INFO info);

        [DllImport(lib)]
        public static extern int sf_close(IntPtr file);

        /// <summary>Writes interleaved frames; count is in samples (frames times channels).</summary>
        [DllImport(lib)]
        public static extern long sf_write_float(IntPtr file, float[] data, long count);

        /// <summary>Reads interleaved frames; count is in samples (frames times channels).</summary>
        [DllImport(lib)]
        public static extern long sf_read_float(IntPtr file, float[] data, long count);
    }
}
