using System;

namespace ProgressMadeEvent
{
    /// <summary>
    /// A message of the upgrader: Actiontype 1 is a warning, 2 an error, anything else an information
    /// </summary>
    public class ProgressMadeEventArgs : EventArgs
    {
        public int Actiontype { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// Progress of a table being copied or of the prepare script ("Preparing Data").
    /// When Done, Current >= 0 means success and Current < 0 failure.
    /// </summary>
    public class ProgressCounterEventArgs : EventArgs
    {
        public string Description { get; set; }
        public long Current { get; set; }
        public long Total { get; set; }
        public bool Done { get; set; }
    }
}
