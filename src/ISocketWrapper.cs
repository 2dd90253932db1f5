/*
 * Extends the periphery contract with a host and port endpoint, a count of bytes waiting, and
 * array reads and writes.
 */
using Melbeto.Communication.Core;

namespace Melbeto.Communication.Socet
{
    public interface ISocketWrapper : IHardwarePeriphery
    {
        string Host { get; set; }

        int Port { get; set; }
          

        int BytesToRead { get; }


        void WriteArray(byte[] message);
        /// <summary>
        /// SocketWrapper returns null here when the read times out or fails, or when the peer
        /// closes before the array fills.
        /// </summary>
        byte[] ReadArray(int length);


    }
}
