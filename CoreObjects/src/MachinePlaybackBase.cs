namespace Wavelet_Tracker
{
    /// <summary>
    /// Base of the machines a composition plays: the .machine plug-ins.
    /// </summary>
    public abstract class MachinePlaybackBase : MachineParameterisedBase
    {
        public bool isMuted = false;
        /// <summary>
        /// None shares the value 0 with EmitsNotes, so an unset field also compares equal to
        /// EmitsNotes.
        /// </summary>
        public MachineLimitations machineLimitations = MachineLimitations.None;

        public MachinePlaybackBase(string type, string author, int version, string name)
            : base(type, author, version, name)
        {
        }
    }
}
