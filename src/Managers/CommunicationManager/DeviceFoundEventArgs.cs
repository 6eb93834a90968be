/*
 * Carries the raw bytes received when a device is found.
 */
using System;

namespace Welbetor.VZeroSettings.Managers.CommunicationManager
{
    public class DeviceFoundEventArgs : EventArgs
    {
        public byte[] DataArray;
    }
}
