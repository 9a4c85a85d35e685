/*
 * Plays audio through PortAudio. open initialises the library, opens a stereo 32-bit float output
 * stream on the default device at sampleRate with 512-frame buffers, records the output latency
 * the stream reports and starts it. From then on PortAudio calls audioCallback for each buffer.
 * The callback takes the next work buffer from the ProductionBuffer given to open, passes it to
 * App.audio.playbackCallback and copies its two channels into the output. close stops and closes
 * any open stream, then terminates the library, and open calls it itself when any step fails.
 */
using System;
using System.Runtime.InteropServices;

namespace Wavelet_Tracker {
    /// <summary>
    /// The sound card: a stereo float output stream on PortAudio's default device (libportaudio.so.2),
    /// fed with the production buffer's work buffers.
    /// </summary>
    public class SoundPortal {
        private const string lib = "libportaudio.so.2";
        /// <summary>
        /// PortAudio's sample format flag for 32-bit float samples, the type audioCallback writes.
        /// </summary>
        private const ulong paFloat32 = 1;
        // frames asked of each callback: one work buffer of the renderer
        private const ulong FRAMES = 512;

        /// <summary>
        /// Rate asked of the device; it only takes effect if set before open.
        /// </summary>
        public int sampleRate = 44100;
        /// <summary>
        /// open overwrites this with the output latency, in seconds, that the opened stream
        /// reports; 0.05 stands until then.
        /// </summary>
        public double latency = 0.05;

        private ProductionBuffer buffer;
        private IntPtr stream = IntPtr.Zero;
        /// <summary>
        /// Held in a field so the delegate outlives open. PortAudio keeps only the native pointer,
        /// and a delegate with no managed reference could be collected while the stream still calls
        /// it.
        /// </summary>
        private PaStreamCallback callback;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PaStreamCallback(IntPtr input, IntPtr output, ulong frameCount, IntPtr timeInfo, ulong statusFlags, IntPtr userData);

        /// <summary>
        /// Laid out to match the head of PortAudio's PaStreamInfo, so open can read outputLatency
        /// from the pointer Pa_GetStreamInfo returns.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct PaStreamInfo {
            public int structVersion;
            public double inputLatency;
            public double outputLatency;
            public double sampleRate;
        }

        [DllImport(lib)] private static extern int Pa_Initialize();
        [DllImport(lib)] private static extern int Pa_Terminate();
        [DllImport(lib)] private static extern IntPtr Pa_GetErrorText(int error);
        [DllImport(lib)] private static extern int Pa_OpenDefaultStream(out IntPtr stream, int numInputChannels, int numOutputChannels, ulong sampleFormat, double sampleRate, ulong framesPerBuffer, PaStreamCallback callback, IntPtr userData);
        [DllImport(lib)] private static extern int Pa_StartStream(IntPtr stream);
        [DllImport(lib)] private static extern int Pa_StopStream(IntPtr stream);
        [DllImport(lib)] private static extern int Pa_CloseStream(IntPtr stream);
        [DllImport(lib)] private static extern IntPtr Pa_GetStreamInfo(IntPtr stream);

        /// <summary>
        /// Opens and starts the stream.
        /// </summary>
        /// <returns>null, or PortAudio's error text.</returns>
        public string open(ProductionBuffer buffer) {
            this.buffer = buffer;
            callback = new PaStreamCallback(audioCallback);
            int error = Pa_Initialize();
            // Each step runs only while error is still 0 (paNoError), so the code of the first
            // failing call is the one reported. Zero input and two output channels give the
            // interleaved stereo layout audioCallback writes.
            if (error == 0) error = Pa_OpenDefaultStream(out stream, 0, 2, paFloat32, sampleRate, FRAMES, callback, IntPtr.Zero);
            if (error == 0) {
                latency = ((PaStreamInfo) Marshal.PtrToStructure(Pa_GetStreamInfo(stream), typeof(PaStreamInfo))).outputLatency;
                error = Pa_StartStream(stream);
            }
            if (error == 0) return null;
            // Undoes whatever succeeded before the failure.
            close();
            return Marshal.PtrToStringAnsi(Pa_GetErrorText(error));
        }

        public void close() {
            // stream is reset to Zero afterwards, so a second close skips the stop and close
            // calls.
            if (stream != IntPtr.Zero) {
                Pa_StopStream(stream);
                Pa_CloseStream(stream);
                stream = IntPtr.Zero;
            }
            Pa_Terminate();
        }

        // copies channels 0 and 1 of the next work buffer, interleaved
        private unsafe int audioCallback(IntPtr input, IntPtr output, ulong frameCount, IntPtr timeInfo, ulong statusFlags, IntPtr userData) {
            // The loop reads frameCount samples from each channel, so the work buffer must hold at
            // least that many; FRAMES asks PortAudio for 512 per call.
            WorkBuffer work = buffer.audioCallback();
            App.audio.playbackCallback(work);
            // Interleaved stereo: for frames 0 and 1 the output holds L0, R0, L1, R1, so 512
            // frames fill 1024 floats.
            float* outp = (float*) output;
            for (int i = 0; i < (int) frameCount; i++) {
                *outp++ = work.buffer[0, i];
                *outp++ = work.buffer[1, i];
            }
            // 0 is paContinue, so PortAudio keeps asking for buffers.
            return 0;
        }
    }
}
