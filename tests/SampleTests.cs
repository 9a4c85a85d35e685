/*
 * Covers the sample slots: creating each sample type, loading a sound file into a PCMSample,
 * refusing a file that is not sound, clearing a slot, keeping samples across a save and reload,
 * and the frames that envelope and PCM samples hand out as events. writeWav writes its test WAV
 * through the libsndfile bindings, and newSampleOf makes a blank sample from the registered
 * prototype of a type. Samples then go into numbered slots through App.samples.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Wavelet_Tracker.Tests
{
	public class SampleTests : AppTest
	{
		/// <summary>A stereo 16-bit WAV of 100 frames at 8000 Hz: left rises from 0 in steps of 0.005, right is -0.5.</summary>
		static string writeWav(string name)
		{
			string path = Path.Combine(home, name);
			LibsndfileWrapper.SF_INFO info = new LibsndfileWrapper.SF_INFO();
			info.samplerate = 8000;
			info.channels = 2;
			info.format = LibsndfileWrapper.SF_FORMAT_WAV | LibsndfileWrapper.SF_FORMAT_PCM_16;
			float[] data = new float[200];
			// Frames are interleaved, left at even and right at odd indices, so frame 50 on the
			// left is 50 × 0.005 = 0.25.
			for (int i = 0; i < 100; i++) { data[i * 2] = i * 0.005f; data[i * 2 + 1] = -0.5f; }
			IntPtr file = LibsndfileWrapper.sf_open(path, LibsndfileWrapper.SFM_WRITE, ref info);
			// The count is items, not frames: 200 values, which is 100 stereo frames.
			LibsndfileWrapper.sf_write_float(file, data, data.Length);
			LibsndfileWrapper.sf_close(file);
			return path;
		}

		/// <summary>
		/// Returns null when no registered prototype has the type.
		/// </summary>
		static Sample newSampleOf(string type)
		{
			foreach (Sample prototype in SampleHandler.sampleTypes) {
				if (prototype.sampleType == type) {
					// as NewSampleDialog does
					Sample s = prototype.newInstance();
					s.newSample(null);
					return s;
				}
			}
			return null;
		}

		[Fact]
		public void newSampleOfEachTypeGoesInItsSlot()
		{
			string[] types = { "Waveform", "PAHDSRO", "PCM (libsndfile)" };
			for (int i = 0; i < types.Length; i++) App.samples.setSample(10 + i, newSampleOf(types[i]));

			for (int i = 0; i < types.Length; i++) Assert.Equal(types[i], App.samples.getSample(10 + i).sampleType);
			// Slot 13 was never set and stays empty.
			Assert.Null(App.samples.getSample(13));
		}

		[Fact]
		public void loadReadsASoundFileIntoAPCMSample()
		{
			Assert.True(App.samples.loadSample(5, writeWav("load.wav")));

			PCMSample s = Assert.IsType<PCMSample>(App.samples.getSample(5));
			Assert.Equal("load.wav", s.sampleName);
			Assert.Equal(2, s.numChannels);
			Assert.Equal(8000, s.sampleRate);
			Assert.Equal(100, s.sampleLength);
			// 100 frames at 8000 Hz last 0.0125 s, which is 12,500,000 in these time units, that
			// is, nanoseconds.
			Assert.Equal(12500000L, s.sampleTime);
			Assert.Equal(0.25f, s.sampleData[0, 50], 3);
			Assert.Equal(-0.5f, s.sampleData[1, 50], 3);
		}

		[Fact]
		public void loadRefusesAFileThatIsNoSound()
		{
			string path = Path.Combine(home, "notes.txt");
			File.WriteAllText(path, "not a sound");

			// A failed load reports false and leaves the slot empty.
			Assert.False(App.samples.loadSample(6, path));
			Assert.Null(App.samples.getSample(6));
		}

		[Fact]
		public void clearEmptiesTheSlot()
		{
			App.samples.setSample(7, newSampleOf("Waveform"));

			App.samples.clearSample(7);

			Assert.Null(App.samples.getSample(7));
			// Clearing removes the sample's definition from the composition as well as the sample.
			Assert.Null(App.shortcuts.getSampleDef(7));
		}

		[Fact]
		public void savedCompositionOpenedAgainHasTheSamples()
		{
			App.samples.loadSample(1, writeWav("kept.wav"));
			WaveformSample wave = (WaveformSample)newSampleOf("Waveform");
			wave.sampleData[3] = -0.75f;
			App.samples.setSample(2, wave);
			EnvelopeSample env = (EnvelopeSample)newSampleOf("PAHDSRO");
			env.PAHDSRO_Values[2] = 0.125f;
			App.samples.setSample(3, env);
			App.saveFile(home + Path.DirectorySeparatorChar, "samples.wtm", false);
			// Emptying slot 1 and starting a new file means every value checked below must come
			// back from the saved file.
			App.samples.clearSample(1);
			App.newFile();

			App.loadFile(Path.Combine(home, "samples.wtm"));

			PCMSample pcm = (PCMSample)App.samples.getSample(1);
			Assert.Equal(100, pcm.sampleLength);
			Assert.Equal(0.25f, pcm.sampleData[0, 50], 3);
			Assert.Equal(-0.5f, pcm.sampleData[1, 99], 3);
			Assert.Equal(-0.75f, ((WaveformSample)App.samples.getSample(2)).sampleData[3]);
			Assert.Equal(0.125f, ((EnvelopeSample)App.samples.getSample(3)).PAHDSRO_Values[2]);
		}

		[Fact]
		public unsafe void anEnvelopeHoldsItsLastValuePastItsLastPoint()
		{
			EnvelopeSample env = (EnvelopeSample)newSampleOf("PAHDSRO");
			env.PAHDSRO_Values[6] = 0.5f;
			// The window starts at sampleTime, the end of the envelope, and runs 1,000,000
			// nanoseconds on.
			PCMEvent e = (PCMEvent)env.getSampleEvents(env.sampleTime, env.sampleTime + 1000000L)[0];
			for (int i = 0; i < e.bufferLength; i++) Assert.Equal(0.5f, e.data[0][i]);
		}

		[Fact]
		public unsafe void pcmEventsStartAtTheFrameOfTheirTimeAndAreSilentPastTheEnd()
		{
			App.samples.loadSample(4, writeWav("events.wav"));
			PCMSample s = (PCMSample)App.samples.getSample(4);

			// frames 96..103 at 8000 Hz: the sample ends after frame 99
			List<SoundEvent> events = s.getSampleEvents(12000000L, 13000000L);

			// 12,000,000 ns × 8000 Hz is frame 96 and 13,000,000 ns is frame 104, so the buffer
			// holds 8 frames; index 3 is frame 99, and indices 4 to 7 fall past the end and are
			// zero.
			PCMEvent e = Assert.IsType<PCMEvent>(Assert.Single(events));
			Assert.Equal(2, e.numChannels);
			Assert.Equal(8, e.bufferLength);
			Assert.Equal(s.sampleData[0, 96], e.data[0][0]);
			Assert.Equal(s.sampleData[1, 99], e.data[1][3]);
			Assert.Equal(0f, e.data[0][4]);
			Assert.Equal(0f, e.data[1][7]);
		}
	}
}
