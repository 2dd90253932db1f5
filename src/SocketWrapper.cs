using System;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

using Melbeto.Communication.Core;

namespace Melbeto.Communication.Socet
{
    public sealed class SocketWrapper : ISocketWrapper
    {
        private Action<HardwarePeripheryState> _stateChanged;
        private TcpClient _client;

        public SocketWrapper()
        {
            _client = new TcpClient();
        }

        public string Host { get; set; }
        public int Port { get; set; }



        /// <summary>
        /// Отправить данные в сокет
        /// </summary>
        /// <param name="message">Массив байтов</param>

        public void WriteArray(byte[] message)
        {
            // Reconnects first so a write after Close or a dropped link opens a fresh connection
            // to Host and Port.
            ReOpenSocketIfNeeded();
            var stream = _client.GetStream();

            stream.Write(message, 0, message.Length);
        }

        /// <summary> 
        /// Читать из сокета
        /// </summary>
        /// <param name="length">Количество байт для считывания</param>
        public byte[] ReadArray(int length)
        {
            try
            {
                var stream = _client.GetStream();
                byte[] readBytes = new byte[length];
                stream.ReadTimeout = 4000;
                // A single Read can return fewer bytes than requested, so read until the array is
                // full; a peer that closes first makes the read fail.
                int offset = 0;
                while (offset < readBytes.Length)
                {
                    int read = stream.Read(readBytes, offset, readBytes.Length - offset);
                    if (read == 0)
                        return null;
                    offset += read;
                }
                return readBytes;
            }
            catch
            {
                // Any failure, including the four-second timeout, a closed client or a null
                // client, comes back as null instead of an exception.
                return null;
            }


        }
        /// <summary>
        /// Доступное количество байт к считыванию
        /// </summary>
        public int BytesToRead
        {
            get
            {
                return _client != null ? _client.Available : 0;
            }
        }


        /// <summary>
        /// Переоткрыть настройки к сокету, если нет соединения
        /// </summary>
        private void ReOpenSocketIfNeeded()
        {
            if (!IsOpen)
            {
                if (_client != null)
                    _client.Close();
                _client = new TcpClient();
                // Connect blocks and throws if the host is unreachable, so a failed reopen leaves
                // a new, unconnected client in place.
                _client.Connect(Host, Port);
                _stateChanged?.Invoke(HardwarePeripheryState.Opened);

            }
        }


        public void Open()
        {
            ReOpenSocketIfNeeded();
        }

        public bool IsOpen
        {
            get { return _client != null && _client.Connected; }
        }

        public void Close()
        {
            if (_client != null)
                try
                {

                    _client.Close();                  
                }
                catch
                {


                }
                finally
                {
                    // Cleared even if Close throws, so IsOpen reports false and the next write
                    // reconnects.
                    _client = null;
                    _stateChanged?.Invoke(HardwarePeripheryState.Closed);
                }

        }

        public void Write(byte[] data)
        {
            this.WriteArray(data);
        }

        public byte[] Read()
        {
            // Reads only what is already buffered; when nothing is waiting this asks for zero
            // bytes and returns an empty array, or null after Close.
            return this.ReadArray(BytesToRead);
        }


        public event Action<HardwarePeripheryState> StateChanged
        {
            // Synchronized accessors lock the instance so concurrent subscribers do not lose each
            // other.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { _stateChanged += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { _stateChanged -= value; }
        }
    }


}
