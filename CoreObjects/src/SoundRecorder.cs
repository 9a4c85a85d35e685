/**
    Records the final output to disk as a .WAV file.
*/
using System;

namespace Wavelet_Tracker {
    /// <summary>
    /// Writes the rendered stereo output to a 16-bit PCM WAV file through libsndfile. start opens
    /// the file, record appends each WorkBuffer to it, and stop closes it.
    /// </summary>
    public class SoundRecorder {

	    /// <summary>
	    /// This stays 44100 until initialise copies the sound card's rate. initialise must run
	    /// before start, because the rate is fixed when the file is opened.
	    /// </summary>
	    private int sampleRate = 44100;
        public IntPtr libsndfileOut;

	    public void initialise(SoundPortal soundcard) {
		    sampleRate = soundcard.sampleRate;
	    }

        /// <summary>
        /// The finalizer closes any file still open.
        /// </summary>
        ~SoundRecorder() {
            stop();
        }

        /// <summary>
        /// Start the SoundRecorder.
        /// </summary>
	    public void start() {
            // Calling start while a file is already open does nothing.
            if (libsndfileOut != IntPtr.Zero) return;
		    string directory;
		    string fileName;
            directory = (string)App.audio.getPreference("Recording Directory");

		    // The file is named after the current DateTime tick count inside the "Recording
		    // Directory" preference.
		    fileName = directory+System.IO.Path.DirectorySeparatorChar+DateTime.Now.Ticks+".wav";
		    try {
			    // Creating an empty file first means an unusable directory throws here, and
			    // recording falls back to the desktop.
			    System.IO.FileStream f = System.IO.File.Create(fileName);
                f.Close();

                LibsndfileWrapper.SF_INFO sf = new LibsndfileWrapper.SF_INFO();
                sf.format = LibsndfileWrapper.SF_FORMAT_WAV | LibsndfileWrapper.SF_FORMAT_PCM_16;
                sf.samplerate = sampleRate;
                sf.channels = 2;
                libsndfileOut = LibsndfileWrapper.sf_open(fileName, LibsndfileWrapper.SFM_WRITE, ref sf);

		    } catch (Exception) {
                try {
			        // If the desktop fallback also fails, the handle stays zero and record writes
			        // nothing.
			        fileName = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)+System.IO.Path.DirectorySeparatorChar+DateTime.Now.Ticks+".wav";
                    LibsndfileWrapper.SF_INFO sf = new LibsndfileWrapper.SF_INFO();
                    sf.format = LibsndfileWrapper.SF_FORMAT_WAV | LibsndfileWrapper.SF_FORMAT_PCM_16;
                    sf.samplerate = sampleRate;
                    sf.channels = 2;
                    libsndfileOut = LibsndfileWrapper.sf_open(fileName, LibsndfileWrapper.SFM_WRITE, ref sf);
                } catch (Exception) {
                }
            }
        }

        /// <summary>
        /// Stop the SoundRecorder.
        /// </summary>
        public void stop() {
            // The handle is cleared before closing, so repeated calls and the finalizer never
            // close the same file twice.
            IntPtr fileToClose = libsndfileOut;
            libsndfileOut = IntPtr.Zero;
            if (fileToClose == IntPtr.Zero) return;
            LibsndfileWrapper.sf_close(fileToClose);
        }

        /// <summary>
        /// Record sound to the file.
        /// </summary>
        /// <param name="buffer"></param>
        public void record(WorkBuffer buffer) {
            if (libsndfileOut == IntPtr.Zero) return;
            float[] tempMergeBuffer = new float[2];
            for (int i = 0; i < buffer.bufferLength; i++) {
                // Each sample is clamped to the range -1 to 1, so 1.3 is written as 1.0.
                float val = buffer.buffer[0, i];
                if (val > 1.0f) val = 1.0f;
                if (val < -1.0f) val = -1.0f;
                tempMergeBuffer[0] = val;

                val = buffer.buffer[1, i];
                if (val > 1.0f) val = 1.0f;
                if (val < -1.0f) val = -1.0f;
                tempMergeBuffer[1] = val;

                // Writing two items per call sends one interleaved left and right frame.
                LibsndfileWrapper.sf_write_float(libsndfileOut, tempMergeBuffer, 2);
            }
        }

    }
}
