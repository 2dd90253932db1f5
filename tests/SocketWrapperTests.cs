/*
 * Tests SocketWrapper against a loopback TcpListener. Each test gets its socket from CreateSocket,
 * which starts the listener and records every StateChanged value into _states. The tests check
 * three things: an open connection carries bytes both ways, a write after Close reconnects, and
 * Open without a listener throws and raises no event.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

using Melbeto.Communication.Core;
using Melbeto.Communication.Socet;
using Xunit;

namespace Melbeto.Communication.Tests
{
    // A TcpListener on loopback plays the device.
    public class SocketWrapperTests
    {
        /// <summary>
        /// Port 0 lets the operating system pick a free port, which CreateSocket reads back after
        /// Start.
        /// </summary>
        private readonly TcpListener _device = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<HardwarePeripheryState> _states = new List<HardwarePeripheryState>();

        private SocketWrapper CreateSocket()
        {
            _device.Start();
            var socket = new SocketWrapper { Host = "127.0.0.1", Port = ((IPEndPoint)_device.LocalEndpoint).Port };
            socket.StateChanged += _states.Add;
            return socket;
        }

        [Fact]
        public void OpenWritesAndReads()
        {
            var socket = CreateSocket();
            socket.Open();
            // Accepting after Open works because the connect completes against the listener's
            // backlog.
            using (var device = _device.AcceptTcpClient())
            {
                Assert.True(socket.IsOpen);
                Assert.Equal(new[] { HardwarePeripheryState.Opened }, _states);

                socket.Write(new byte[] { 1, 2, 3 });
                var received = new byte[3];
                Assert.Equal(3, device.GetStream().Read(received, 0, 3));
                Assert.Equal(new byte[] { 1, 2, 3 }, received);

                device.GetStream().Write(new byte[] { 4, 5, 6, 7 }, 0, 4);
                // Two of the four bytes are taken, so BytesToRead is polled until it shows the
                // other two, which Read then returns.
                Assert.Equal(new byte[] { 4, 5 }, socket.ReadArray(2));
                Assert.True(SpinWait.SpinUntil(() => socket.BytesToRead == 2, 2000));
                Assert.Equal(new byte[] { 6, 7 }, socket.Read());

                // A message in two segments is read whole.
                device.GetStream().Write(new byte[] { 8 }, 0, 1);
                // The second byte arrives 200 ms later, so ReadArray must wait for both bytes and
                // not return after the first.
                Task.Delay(200).ContinueWith(_ => device.GetStream().Write(new byte[] { 9 }, 0, 1));
                Assert.Equal(new byte[] { 8, 9 }, socket.ReadArray(2));
            }
            socket.Close();
            _device.Stop();
        }

        [Fact]
        public void CloseThenWriteReconnects()
        {
            var socket = CreateSocket();
            socket.Open();
            using (_device.AcceptTcpClient())
            {
                socket.Close();
                Assert.False(socket.IsOpen);
                // After Close, reads return null and do not throw.
                Assert.Null(socket.ReadArray(1));
                Assert.Null(socket.Read());

                // This write opens a fresh connection, which the listener accepts as a second
                // client.
                socket.WriteArray(new byte[] { 9 });
                using (var device = _device.AcceptTcpClient())
                {
                    Assert.Equal(9, device.GetStream().ReadByte());
                }
            }
            Assert.True(socket.IsOpen);
            // The device has closed the connection, so nothing more can be read.
            Assert.Null(socket.ReadArray(1));
            Assert.Equal(new[] { HardwarePeripheryState.Opened, HardwarePeripheryState.Closed, HardwarePeripheryState.Opened }, _states);
            socket.Close();
            _device.Stop();
        }

        [Fact]
        public void OpenWithoutDeviceThrows()
        {
            var socket = CreateSocket();
            _device.Stop();

            Assert.Throws<SocketException>(() => socket.Open());
            Assert.False(socket.IsOpen);
            Assert.Empty(_states);
        }
    }
}
