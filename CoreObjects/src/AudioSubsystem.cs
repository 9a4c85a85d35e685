using System;
using System.Threading;

namespace Wavelet_Tracker {
    /// <summary>
    /// The audio subsystem (App.audio): runs the machines of the composition in work order on the
    /// production thread, renders their events on the rendering thread, plays them through the sound
    /// card and records them. Play goes PREBUFFERING -> BUFFERED -> PLAYING; stop (or the song's end
    /// reaching the sound card) goes back to RUNNING, where the engine runs without song ticks so that
    /// live triggers still sound.
    /// </summary>
    public class AudioSubsystem : Subsystem {
        public PlayState state = PlayState.STOPPED;
        public float globalOutputVol = 0.8f;
        public bool isRecording = false;
        public AudioPathReflection reflection;
        /// <summary>
        /// Empty until rebuild, so the lookups and the production loop find no machines.
        /// </summary>
        public MachineWrapper[] workOrder = new MachineWrapper[0];

        private ProductionBuffer buffer = new ProductionBuffer();
        private SoundRenderer renderer;
        private SoundPortal soundcard = new SoundPortal();
        private SoundRecorder recorder = new SoundRecorder();
        private Thread productionThread;
        // the rows played: from playStart up to (not including) playEnd
        private int playStart, playEnd;
        // whether the song plays once the buffers are flushed
        private bool songPlaying = false;

        public AudioSubsystem() : base("Audio") {
            SystemPreference pref = new SystemPreference();
            pref.prefName = "Recording Directory";
            pref.prefValue = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            pref.prefOptions = new PreferenceOption[0];
            systemPrefs.Add(pref);
            pref = new SystemPreference();
            pref.prefName = "Buffer Latency";
            pref.prefValue = 200000000L;
            pref.prefOptions = new PreferenceOption[0];
            systemPrefs.Add(pref);
            renderer = new SoundRenderer(buffer);
        }

        /// <summary>
        /// Opens the sound card and starts the rendering and production threads.
        /// </summary>
        public override bool initialise() {
            string error = soundcard.open(buffer);
            // Without a sound card, initialisation goes on and only the result is false.
            if (error != null) App.window.showMessage("The sound card could not be opened: " + error, "No sound");
            renderer.initialise(soundcard);
            buffer.createEventBuffers();
            recorder.initialise(soundcard);
            renderer.startThread();
            // Runs until App.isRunning is false; shutdown joins it.
            productionThread = new Thread(new ThreadStart(spinProduction));
            productionThread.Name = "Production Thread";
            productionThread.Start();
            return error == null;
        }

        /// <summary>
        /// Builds the live machines and the work order from the composition, and seeks them to its start.
        /// A song playing stops; the buffers are flushed of what the old machines made.
        /// </summary>
        public void rebuild() {
            // Holds the same lock as the production thread, which reads workOrder and state under
            // it.
            lock (this) {
                reflection = new AudioPathReflection();
                workOrder = ProductionHelper.generateWorkOrder(reflection);
                playStart = 0;
                playEnd = App.shortcuts.getArrangementLength();
                seek(playStart, playEnd);
                App.window.playTime = 0;
                songPlaying = false;
                // A stopped engine starts RUNNING. Otherwise PREBUFFERING makes the production
                // thread flush and seek again, and then RUNNING, since songPlaying is now false.
                state = (state == PlayState.STOPPED) ? PlayState.RUNNING : PlayState.PREBUFFERING;
                showStatus();
            }
        }

        /// <summary>
        /// Ends recording and closes the sound card, once App.isRunning is false.
        /// </summary>
        public void shutdown() {
            // Blocks until App.isRunning is false, because both threads loop on it. Recording ends
            // only after they stop.
            if (productionThread != null) productionThread.Join();
            if (renderer.renderThread != null) renderer.renderThread.Join();
            if (isRecording) record();
            soundcard.close();
        }

        public MachinePlaybackBase findMachineReflection(string machineName) { return reflection.findMachine(machineName); }

        /// <summary>
        /// Passes a parameter change to the machine at once.
        /// </summary>
        public void triggerRealTime(MachineBase machine, MachineParameterChange change) {
            MachineWrapper wrapper = findWrapper(machine);
            if (wrapper != null) wrapper.triggerRealTime(change);
        }

        /// <summary>
        /// Plays a pattern on the machine at once.
        /// </summary>
        public void triggerRealTime(MachineBase machine, CompositionNode pattern) {
            MachineWrapper wrapper = findWrapper(machine);
            if (wrapper != null && pattern != null) wrapper.triggerRealTime(pattern);
        }

        private MachineWrapper findWrapper(MachineBase machine) {
            foreach (MachineWrapper wrapper in workOrder) {
                if (wrapper.machine == machine) return wrapper;
            }
            return null;
        }

        public void recordingCallback(WorkBuffer work) {
            lock (recorder) recorder.record(work);
        }

        /// <summary>
        /// Called with each buffer the sound card takes: shows the time, tick, buffers and volume playing.
        /// </summary>
        public void playbackCallback(WorkBuffer work) {
            App.window.volValue = work.volStamp;
            if (work.buffStamp != null) App.window.buffValue = work.buffStamp;
            // A negative time stamp is a buffer outside the song. Play time only follows buffers
            // played while PLAYING.
            if (state != PlayState.PLAYING || work.timeStamp < 0) return;
            App.window.playTime = work.timeStamp;
            if (work.tickStamp >= 0) App.window.tickPlaying = work.tickStamp;
        }

        /// <summary>
        /// Plays the arrangement from the start marker to the end marker (or from its start to its end).
        /// </summary>
        public void play() {
            playStart = App.window.getStartMarker();
            playEnd = App.window.getEndMarker();
            // Negative markers mean unset.
            if (playStart < 0) playStart = 0;
            if (playEnd < 0) playEnd = App.shortcuts.getArrangementLength();
            lock (this) {
                songPlaying = true;
                state = PlayState.PREBUFFERING;
                showStatus();
            }
        }

        /// <summary>
        /// Stops the song and the notes playing; the engine keeps running for live triggers.
        /// </summary>
        public void stop() {
            // Monitor locks are re-entrant, so spinProduction can call this while it holds the
            // lock.
            lock (this) {
                songPlaying = false;
                // flushes what is buffered and seeks the machines, so the notes playing end; then RUNNING
                state = PlayState.PREBUFFERING;
                foreach (MachineWrapper wrapper in workOrder) wrapper.playingPatterns.Clear();
                showStatus();
            }
        }

        /// <summary>
        /// Starts or stops recording what plays to a WAV file in the "Recording Directory".
        /// </summary>
        public void record() {
            lock (recorder) {
                if (isRecording) recorder.stop();
                else {
                    recorder.start();
                    if (recorder.libsndfileOut == IntPtr.Zero) App.window.showMessage("Unable to make a file to record to, in the recording directory or on the desktop.", "Error!");
                }
                // Follows whether a file is open, so a failed start leaves recording off.
                isRecording = recorder.libsndfileOut != IntPtr.Zero;
            }
            showStatus();
        }

        private void showStatus() {
            // For example "PLAYING + REC".
            App.window.statusString = state + (isRecording ? " + REC" : "");
        }

        // seeks the renderer and every machine to the start of the rows to play
        private void seek(int startTick, int endTick) {
            App.window.totalTime = renderer.seek(startTick, 0, endTick);
            foreach (MachineWrapper wrapper in workOrder) wrapper.seek(startTick, 0, endTick);
        }

        // runs the machines in work order into the production buffer
        private void spinProduction() {
            try {
                while (App.isRunning) {
                    SoundBuffer output = null;
                    lock (this) {
                        // Each step waits until the renderer has reached the same state, so both
                        // sides flush and start in step.
                        if (state == PlayState.PREBUFFERING && renderer.state == PlayState.PREBUFFERING) {
                            seek(playStart, playEnd);
                            buffer.clearEventBuffers();
                            // -1 until the first song buffer reaches the sound card;
                            // playbackCallback only sets non-negative times.
                            if (songPlaying) App.window.playTime = -1;
                            state = songPlaying ? PlayState.BUFFERED : PlayState.RUNNING;
                            showStatus();
                        } else if (state == PlayState.BUFFERED && renderer.state == PlayState.BUFFERED) {
                            state = PlayState.PLAYING;
                            showStatus();
                        } else if (state == PlayState.PLAYING && App.window.playTime >= App.window.totalTime) {
                            stop();
                        }
                        if (state == PlayState.BUFFERED || state == PlayState.PLAYING || state == PlayState.RUNNING) output = buffer.productionCallback();
                        if (output != null) {
                            // Every machine produces for the same interval, in work order, before
                            // the masters' outputs are collected.
                            foreach (MachineWrapper wrapper in workOrder) wrapper.produce(buffer.bufferTime);
                            // the master machines' outputs are the sink: a muted master is dropped
                            foreach (MachineWrapper wrapper in workOrder) {
                                if (!wrapper.machine.isMaster) continue;
                                bool muted = ((MachinePlaybackBase) wrapper.machine).isMuted;
                                foreach (MachineConnection connection in wrapper.machine.outputs) {
                                    if (muted) connection.buffer.clear();
                                    else output.addAllEvents(connection.buffer, true);
                                }
                            }
                        }
                    }
                    // Nothing to fill: sleeps rather than spin while holding no lock.
                    if (output == null) Thread.Sleep(1);
                }
            } catch (Exception e) {
                // Clears the flag so the other loops that watch it stop too.
                App.isRunning = false;
                string errorMessage = "The application crashed while PRODUCING:\r\n\r\n" + e.ToString() + "\r\n\r\nPlease report this error to the development team.";
                PhoneHome.phoneHome("CRASH!\r\n\r\n" + errorMessage, "");
                Logger.writeError(errorMessage, "Production");
                ErrorDialog.Show(errorMessage);
            }
        }
    }
}
