/*
 * Holds multi-channel float audio in memory from UnsafeMemAllocator, one pointer per channel, each
 * bufferLength samples long. Every constructor adds its sample count to the shared
 * samplesAllocated counter, and Dispose or the finalizer subtracts it again. The dataAllocated
 * flag makes sure only one of those two returns the memory.
 */
using System;

namespace Wavelet_Tracker {
	/// <summary>
	/// A block of multi-channel PCM audio held in natively allocated memory.
	/// </summary>
	public unsafe class PCMEvent: SoundEvent {

		public int numChannels;
		public int bufferLength;
		public float*[] data;
		/// <summary>
		/// Counts samples across all instances and is changed only through Interlocked.Add, so
		/// several threads can create and release events at the same time.
		/// </summary>
		public static int samplesAllocated;

		/// <summary>
		/// Skips cleanup if Dispose has already cleared dataAllocated.
		/// </summary>
		~PCMEvent() {
			if (dataAllocated) {
				for (int i = 0; i < numChannels; i++) {
					UnsafeMemAllocator.Allocator.retMemory(data[i], bufferLength);
				}
				System.Threading.Interlocked.Add(ref samplesAllocated, -numChannels * bufferLength);
			}
		}

		/// <summary>
		/// Returns the sample memory to the allocator
		/// </summary>
		public void Dispose() {
			if (!dataAllocated) {
				Console.WriteLine("Resistance is futile!");
			} else {
				// The flag is cleared before the memory is returned, which keeps the finalizer
				// from returning it a second time.
				dataAllocated = false;
				for (int i = 0; i < numChannels; i++) {
					UnsafeMemAllocator.Allocator.retMemory(data[i], bufferLength);
				}
				System.Threading.Interlocked.Add(ref samplesAllocated, -numChannels * bufferLength);
			}
		}

		/// <summary>
		/// Uses a default sample rate of 48000.
		/// </summary>
		public PCMEvent(long start, long end, int numChannels): this(start, end, numChannels, 48000) {}

		public bool dataAllocated = true;

		/// <summary>
		/// Copies the contents of a rendered work buffer
		/// </summary>
		public PCMEvent(long start, long end, WorkBuffer buffer): base(start, end, EventType.AUDIO_PCM) {
			// A work buffer always yields 8 channels of 256 samples, so 8 × 256 = 2048 samples are
			// counted.
			numChannels = 8;
			bufferLength = 256;
			data = new float*[8];
			for (int i = 0; i < 8; i++) {
				data[i] = (float*) UnsafeMemAllocator.Allocator.getMemory(256);
			}
			// Copies from the buffer's [channel, sample] array into one native array per channel.
			for (int sample = 0; sample < 256; sample++) {
				for (int channel = 0; channel < 8; channel++) {
					data[channel][sample] = buffer.buffer[channel, sample];
				}
			}
			System.Threading.Interlocked.Add(ref samplesAllocated, 2048);
		}

		public PCMEvent(long start, long end, int numChannels, int sampleRate): base(start, end, EventType.AUDIO_PCM) {
			long length = end - start;
			// Start and end are in nanoseconds. For example, a 1,000,000 ns span at 48000 Hz gives
			// 1,000,000 × 0.000048 = 48 samples. Any span shorter than one sample is raised to 1.
			bufferLength = (int) (length * (sampleRate / 1e+9));
			if (bufferLength < 1) bufferLength = 1;
			data = new float*[numChannels];
			for (int i = 0; i < numChannels; i++) {
				data[i] = (float*) UnsafeMemAllocator.Allocator.getMemory(bufferLength);
			}
			this.numChannels = numChannels;
			System.Threading.Interlocked.Add(ref samplesAllocated, numChannels * bufferLength);
		}

		/// <summary>
		/// The unused bool only picks this overload, which takes the sample count directly instead
		/// of working it out from time and rate.
		/// </summary>
		public PCMEvent(long start, long end, int numChannels, int bufferLength, bool dummy): base(start, end, EventType.AUDIO_PCM) {
			this.bufferLength = bufferLength;
			data = new float*[numChannels];
			for (int i = 0; i < numChannels; i++) {
				data[i] = (float*) UnsafeMemAllocator.Allocator.getMemory(bufferLength);
			}
			this.numChannels = numChannels;
			System.Threading.Interlocked.Add(ref samplesAllocated, numChannels * bufferLength);
		}

		public override string ToString() {
			string output = "PCM: ";
			output = output + "Time=" + startTime + "ns";
			return output;
		}

		public void clearData() {
			for (int i = 0; i < numChannels; i++) {
				float* channel = data[i];
				for (int j = 0; j < bufferLength; j++) {
					channel[j] = 0f;
				}
			}
		}

		public PCMEvent makeCopy() {
			// Passes bufferLength straight through, so the copy has exactly as many samples as the
			// source.
			PCMEvent copy = new PCMEvent(startTime, endTime, numChannels, bufferLength, true);
			for (int i = 0; i < numChannels; i++) {
				for (int j = 0; j < bufferLength; j++) {
					copy.data[i][j] = data[i][j];
				}
			}
			return copy;
		}

		public void amplify(float amp) {
			for (int i = 0; i < numChannels; i++) {
				for (int j = 0; j < bufferLength; j++) {
					data[i][j] *= amp;
				}
			}
		}

		/// <summary>
		/// Moves only the time stamps; the sample data is left as it is.
		/// </summary>
		public void timeshift(long shift) {
			startTime += shift;
			endTime += shift;
		}
	}
}
