using System;

namespace Wavelet_Tracker {
    /// <summary>
    /// SKELETON: the audio subsystem (App.audio).
    /// </summary>
    public class AudioSubsystem : Subsystem {
        public PlayState state = PlayState.STOPPED;
        public float globalOutputVol = 0.8f;
        public bool isRecording = false;
        public AudioPathReflection reflection;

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
        }

        public override bool initialise() { return true; }
        public void rebuild() { reflection = new AudioPathReflection(); }
        public void shutdown() { }
        public MachinePlaybackBase findMachineReflection(string machineName) { return reflection.findMachine(machineName); }
        public void triggerRealTime(MachineBase machine, MachineParameterChange change) { }
        public void triggerRealTime(MachineBase machine, CompositionNode pattern) { }
        public void recordingCallback(WorkBuffer work) { }
        public void play() { }
        public void stop() { }
        public void record() { }
    }
}
