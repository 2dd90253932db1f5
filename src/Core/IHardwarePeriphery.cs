/*
 * Declares opening, closing, writing and reading byte arrays on a device, with an event that
 * carries the new state.
 */
using System;

namespace Melbeto.Communication.Core
{
    public interface IHardwarePeriphery
    {
        void Open();

        bool IsOpen { get; }

        void Close();

        void Write(byte[] data);

        byte[] Read();

        event Action<HardwarePeripheryState> StateChanged;
    }
}
