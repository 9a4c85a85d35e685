/*
 * Fills the production buffer's work buffers with rendered audio on its own thread. initialise
 * sizes the buffers from the sample rate and the latency preference, seek builds the tick timer,
 * and startThread runs spinRender. spinRender follows App.audio.state, and for each free work
 * buffer it stamps timing, renders, records if needed, and applies the global volume.
 */
using System;
using System.Collections;
using System.Threading;

namespace Wavelet_Tracker {
	/// <summary>
	/// Runs the rendering thread, which fills the production buffer's work buffers
	/// with rendered audio ahead of playback.
	/// </summary>
	public class SoundRenderer {

		private const int BUFFERSIZE = 512;

		private ProductionBuffer buffer;
		private SoundBuffer renderBuffer;
		/// <summary>
		/// Assigned only in seek, so seek must run before the audio state reaches a rendering
		/// state.
		/// </summary>
		private TickTimer controlTicks;
		public RendererHelper helper;
		private int numBuffers = 10;
		public PlayState state = PlayState.STOPPED;
		private int workCount = 0;
		public Thread renderThread;

		public SoundRenderer(ProductionBuffer buffer) {
			this.buffer = buffer;
		}

		public bool initialise(SoundPortal soundcard) {
			helper = new RendererHelper();
			helper.initialise(soundcard);
			// Buffer time is in nanoseconds. For example, 512 samples at 48000 Hz gives
			// 512,000,000,000 / 48000 = 10,666,666 ns.
			buffer.bufferTime = BUFFERSIZE * 1000000000L / soundcard.sampleRate;
			double latency = (long) App.audio.getPreference("Buffer Latency") / 1e+9;
			double remaining = latency - soundcard.latency;
			double bufferSeconds = buffer.bufferTime / 1e+9;
			// Buffer count is the latency left after the soundcard's share, divided by one
			// buffer's length. For example, 0.1 s minus 0.02 s is 0.08 s, and 0.08 / 0.0106667
			// gives 7, with a minimum of 3.
			numBuffers = (int) (remaining / bufferSeconds);
			if (numBuffers < 3) numBuffers = 3;
			buffer.createRenderBuffers(numBuffers, BUFFERSIZE);
			Console.WriteLine("Allocated buffers: " + numBuffers);
			renderBuffer = new SoundBuffer();
			return true;
		}

		public void startThread() {
			ThreadStart start = new ThreadStart(spinRender);
			renderThread = new Thread(start);
			renderThread.Name = "Rendering Thread";
			renderThread.Priority = ThreadPriority.BelowNormal;
			renderThread.Start();
		}

		public void spinRender() {
			try {
				while (App.isRunning) {
					PlayState audioState = App.audio.state;
					if (state != audioState) {
						// Entering prebuffering drops everything already rendered and starts a
						// fresh sound buffer.
						if (audioState == PlayState.PREBUFFERING) {
							buffer.clearRenderBuffers();
							renderBuffer = new SoundBuffer();
							state = audioState;
						} else if (audioState == PlayState.BUFFERED) {
							// The BUFFERED state is taken on only once the production buffer
							// reports itself buffered, so this check repeats on each loop until
							// then.
							if (buffer.rendererBuffered()) state = audioState;
						} else {
							state = audioState;
						}
					}
					// Rendering follows the audio system's state, not the local copy, so it runs
					// as soon as the state is BUFFERED, PLAYING or RUNNING.
					if (audioState == PlayState.BUFFERED || audioState == PlayState.PLAYING || audioState == PlayState.RUNNING) {
						WorkBuffer work = buffer.renderingCallback();
						if (work != null) {
							renderBuffer.addAllEvents(work.events, true);
							long timeStamp = controlTicks.getNextUnproducedRealTime();
							Queue tickEvents = controlTicks.produceTicks(buffer.bufferTime);
							work.timeStamp = timeStamp;
							// Stays -1 if this buffer's interval holds no TickCommand; otherwise
							// the last tick index in the interval is kept.
							work.tickStamp = -1;
							while (tickEvents.Count > 0) {
								SoundEvent evt = (SoundEvent) tickEvents.Dequeue();
								if (evt is TickCommand) work.tickStamp = ((TickCommand) evt).tickIndex;
							}
							work.buffStamp = new int[] { buffer.rendererPlaybackIndex, buffer.rendererWorkingIndex,
								buffer.productionPlaybackIndex, buffer.productionWorkingIndex };
							helper.doRendering(work, renderBuffer, buffer.bufferTime);
							// Recording happens before the global volume is applied, so recorded
							// audio does not follow the output volume.
							if (App.audio.isRecording && (audioState == PlayState.PLAYING || audioState == PlayState.BUFFERED)) App.audio.recordingCallback(work);
							work.adjustVolume(App.audio.globalOutputVol);
							// Resetting the idle counter keeps the next sleeps short; it becomes 1
							// after the increment below.
							workCount = 0;
						} else {
							sleep();
						}
					} else {
						sleep();
					}
					workCount++;
				}
			} catch (Exception e) {
				// Clears App.isRunning so the loop ends, then reports the error through PhoneHome,
				// Logger and ErrorDialog.
				App.isRunning = false;
				string errorMessage = "The application crashed while RENDERING:\r\n\r\n" + e.ToString() + "\r\n\r\nPlease report this error to the development team.";
				PhoneHome.phoneHome("CRASH!\r\n\r\n" + errorMessage, "");
				Logger.writeError(errorMessage, "Renderer");
				ErrorDialog.Show(errorMessage);
			}
		}

		// backs off the longer the thread has been idle
		private void sleep() {
			// Sleep length grows by 1 ms per 100 idle loops, capped at 100 ms. For example, after
			// 250 idle loops it sleeps 2 ms, and below 100 it sleeps 0 ms.
			int millis = workCount / 100;
			if (millis > 100) millis = 100;
			Thread.Sleep(millis);
		}

		/// <summary>
		/// Builds a new tick timer from the master tick times for startTick to endTick, moves it to
		/// seekTick, and returns the range's length in time.
		/// </summary>
		public long seek(int startTick, int seekTick, int endTick) {
			Tick[] ticks = TickGenerator.generateMasterTickTimes(startTick, endTick);
			controlTicks = new TickTimer(ticks);
			controlTicks.seek(seekTick);
			return controlTicks.timeLength();
		}
	}
}
