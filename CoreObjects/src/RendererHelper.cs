/// <summary>
/// The RendererHelper classes are used to render SoundEvents to a buffer.
/// </summary>
using System;
using System.Collections.Generic;

namespace Wavelet_Tracker {
	/// <summary>
	/// Renders wavelet and PCM events into stereo work buffers, using precomputed tables instead of
	/// calling Math.Sin for each sample.
	/// </summary>
	public class RendererHelper {

		private float[] sinFunc;
		private float[] windowFunc;

		double samplesPerClick;
		int sampleRate;
		float nyquistLimit;
		int tableRes = 16384;

		// Whether we dispose of sound events AFTER they've been used.
		public bool disposeEvents = true;

		public RendererHelper() {
			// Precalculate trig tables.
			windowFunc = new float[tableRes];
			sinFunc = new float[tableRes];

			for (int i=0; i<tableRes; i++) {
				double xLocation = (double)i / (double)tableRes;
				xLocation *= Math.PI;
				// sin² over half a period: 0 at index 0, 1 at index 8192, and back toward 0, so
				// every wavelet fades in and out.
				windowFunc[i] = (float)(Math.Sin(xLocation) * Math.Sin(xLocation));

				xLocation = (double)i / (double)tableRes;
				xLocation *= Math.PI * 2.0;
				// One full sine period; indexes into it wrap with % tableRes.
				sinFunc[i] = (float)Math.Sin(xLocation);
			}
		}

		/// <summary>
		/// This should be called by any RHelper object whenever its parent machine object initialises itself.
		/// </summary>
		/// <param name="soundcard"></param>
		public void initialise(SoundPortal soundcard) {
			initialise(soundcard.sampleRate);
		}

        public void initialise(int sRate) {
			// Event times are in nanoseconds, so at 44100 Hz one nanosecond is 0.0000441 frames.
			samplesPerClick = (double)sRate / 1000000000.0;
			sampleRate = sRate;
			// Integer division happens before the float conversion; 44100 gives 22050.
			nyquistLimit = sampleRate / 2;
		}

		/// <summary>
		/// Apply data from a SoundBuffer onto a WorkBuffer.
		/// </summary>
		/// <param name="output"></param>
		/// <param name="input"></param>
		/// <param name="bufferTime"></param>
		public void doRendering(WorkBuffer output, SoundBuffer input, long bufferTime) {
			long startTime = output.timeStamp;
			long endTime = startTime + bufferTime;

			// Cleared first so the buffer holds only this pass's output.
			output.clearData();

			List<SoundEvent> workList;

			// This also drops events that ended before startTime.
			workList = input.getForRendering(startTime, endTime, disposeEvents);

			// Go through all the SoundEvents in the input buffer and do the rendering.
            float
                // What is the volume threshold for ADDING a wavelt to the input buffer?
                volThreshold = 0.0001f
            ;

            // An exception stops the remaining events of this pass, but calcVolStamp still runs
            // and the buffer still goes out.
            try {
                foreach (SoundEvent se in workList) {
				    // Go through the events.
				    if (se.eventType == EventType.AUDIO_WAVELETS) {
					    WaveletEvent w = (WaveletEvent)se;

                        // Wavelets at 16 Hz or below, at or above Nyquist, or at amplitude 0.0001
                        // or less are skipped.
                        if (w.frequency > 16 && w.frequency < nyquistLimit && w.amplitude > volThreshold)
						    render(startTime, endTime, w, output.buffer, output.bufferLength);
				    }

				    if (se.eventType == EventType.AUDIO_PCM) {
					    // Render a PCM event.
					    PCMEvent p = (PCMEvent)se;
					    render(startTime, endTime, p, output.buffer, output.bufferLength);
				    }
			    }
            } catch (Exception e) {
                Logger.writeError("Render exception: "+e.ToString(), "Renderer");
            }
            
			// The board is ready for the sound card...
			output.calcVolStamp();
		}

		/// <summary>
		/// Render a PCM event onto the workbuffer.
		/// </summary>
		/// <param name="startTime"></param>
		/// <param name="endTime"></param>
		/// <param name="p"></param>
		/// <param name="buffer"></param>
		/// <param name="bufferLength"></param>
		private unsafe void render(long startTime, long endTime, PCMEvent p, float[,] buffer, int bufferLength) {
			if (p.bufferLength == 0) return;
			double bufferStep, positionStep;
			double startFrame = 0, endFrame = bufferLength;
			double positionStart = 0, positionEnd = p.bufferLength;
			long duration = p.endTime - p.startTime;

			// Source frames per nanosecond of the event's duration.
			positionStep = positionEnd / duration;

			// Find START FRAME and POSITION START (or END FRAME and POSITION END).
			// Check the start time of the PCMEvent before everything.
			if (p.startTime < startTime) {
				positionStart = (startTime - p.startTime) * positionStep; // Cook the start time into a PCM position
			} else {
				startFrame = (p.startTime - startTime) * samplesPerClick;
			}

			// Now check the end time of the PCMEvent
			if (p.endTime < endTime) {
				endFrame = (p.endTime - startTime) * samplesPerClick;
			} else {
				positionEnd = (endTime - p.startTime) * positionStep;
			}

			// Work out a step amount to move through the buffer evenly.
			bufferStep = (positionEnd - positionStart) / (endFrame - startFrame);

			int frameCount = 0;

			for (int i=(int)startFrame; i<(int)endFrame; i++) {
				int workFrame = (int)(positionStart + frameCount * bufferStep);
				buffer[0, i] += p.data[0][workFrame];
				if (p.numChannels > 1) {
					buffer[1, i] += p.data[1][workFrame];
				} else {
					// A mono source feeds both channels.
					buffer[1, i] += p.data[0][workFrame];
				}
				frameCount++;
			}
		}

		/// <summary>
		/// Render a SoundEvent onto the workbuffer.
		/// </summary>
		/// <param name="startTime"></param>
		/// <param name="endTime"></param>
		/// <param name="w"></param>
		/// <param name="buffer"></param>
		private void render(long startTime, long endTime, WaveletEvent w, float[,] buffer, int bufferLength) {
			
			/// calculate how many frames in the buffer the wavelet will play for
			double bufferStart=0, bufferEnd=1;

			int startFrame = 0;
			int endFrame = bufferLength; // OR = buffer length...

			long waveDuration;
			waveDuration = w.endTime - w.startTime;

			if (w.startTime > startTime) {
				startFrame = (int)((w.startTime - startTime) * samplesPerClick);
			} else {
				// Fraction of the wavelet already played before this buffer.
				bufferStart = (double)(startTime - w.startTime) / (double)waveDuration;
			}

			if (w.endTime > endTime) {
				bufferEnd = (double)(endTime - w.startTime) / (double)waveDuration;
				endFrame = bufferLength; // That means it goes to the next buffer (might aswell end here)
			} else {
				endFrame = (int)((w.endTime - startTime) * samplesPerClick);
			}

			// Work out how far to increment the buffer position after each frame.
			double bufferStep = (bufferEnd - bufferStart) / (endFrame - startFrame);
			int bufferStartInt;

			// Calculate buffer positions
			bufferStart *= tableRes;
			bufferStep *= tableRes;
			bufferStartInt = (int)(bufferStart);

			// Calculate wave positions
			double positionStep = (double)w.frequency / sampleRate;
			double phaseOffset = (double)w.phase / (Math.PI * 2.0);

			// Position is taken relative to the wavelet's midpoint and scaled by w.length before
			// the phase is added.
			double positionStart = (bufferStart / tableRes) - 0.5;
			positionStart *= w.length;
			positionStart += phaseOffset;

			positionStep *= tableRes;
			int waveStart = (int)(positionStart * tableRes);
			// Because in trigonometry pos is always +if(n), then just modulo the buffer with resoultion many times.
			while (waveStart < 0) waveStart += tableRes;

			float volume = w.amplitude;

			// Pan amounts
			float leftPan = 1.0f;
			float rightPan = 1.0f;
			float xPosition = w.xPos;
			// xPos 0.5 gives left 0.5 and right 1; xPos -0.5 gives left 1 and right 0.5; 0 leaves
			// both at full.
			if (xPosition > 0.0f) {
				leftPan = 1.0f - xPosition;
			} else {
				rightPan = xPosition + 1.0f;
			}

			// Now trace through the buffer array, using the lookup tables (modulo is only needed on sinFunc[]).
			int bufferPos = 0;
			for (int bufferIndex=startFrame; bufferIndex<endFrame; bufferIndex++) {
				// Add functions together (eg. volume * window) and apply panning.
				float addedAmount = windowFunc[bufferStartInt + (int)(bufferStep * bufferPos)] * volume;
				addedAmount *= sinFunc[(waveStart + (int)(bufferPos * positionStep)) % tableRes];
				bufferPos++;
				buffer[0, bufferIndex] += addedAmount * leftPan;
				buffer[1, bufferIndex] += addedAmount * rightPan;
			}
		}
	}
}
