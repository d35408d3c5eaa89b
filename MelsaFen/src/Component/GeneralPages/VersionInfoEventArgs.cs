/*
 * Event data carrying one read-only flag, HideNextTime, fixed when the instance is constructed.
 */
using System;

namespace MelsaFen.Component.GeneralPages
{
    public class VersionInfoEventArgs : EventArgs
    {
        public VersionInfoEventArgs(bool hideNextTime)
        {
            HideNextTime = hideNextTime;
        }

        public bool HideNextTime { get; }
    }
}
