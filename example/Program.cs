/*
 * Sends the third argument as ASCII to the given host and port, then prints the reply of the same
 * length.
 */
using System;
using System.Text;

using Melbeto.Communication.Socet;

namespace Melbeto.Communication.Example
{
    class Program
    {
        static void Main(string[] args)
        {
            // args[0] is the host and args[1] the port; too few arguments or a non-numeric port
            // throw here.
            var socket = new SocketWrapper { Host = args[0], Port = int.Parse(args[1]) };
            socket.StateChanged += state => Console.WriteLine(state);

            byte[] message = Encoding.ASCII.GetBytes(args[2]);
            socket.WriteArray(message);
            byte[] reply = socket.ReadArray(message.Length);
            Console.WriteLine(reply != null ? Encoding.ASCII.GetString(reply) : "no reply");

            socket.Close();
        }
    }
}
