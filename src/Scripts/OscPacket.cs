/*
 * Gathers int, double and string values in order and sends the bytes a subclass builds from them
 * as one UDP datagram. A packet made with a null client sends through the shared static UdpClient,
 * which must be set before Send.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace ConductorConnect
{
    public abstract class OscPacket
    {
        /* <summary>The socket that packets are sent through, unless a
            packet was made with its own.</summary> */
        public static UdpClient UdpClient { get; set; }

        protected readonly List<object> data = new List<object>();
        private readonly UdpClient client;

        protected OscPacket(UdpClient client)
        {
            this.client = client;
        }

        public void Append(int value)
        {
            data.Add(value);
        }

        public void Append(double value)
        {
            data.Add(value);
        }

        public void Append(string value)
        {
            Assert.ParamIsNotNull("value", value);
            data.Add(value);
        }

        public abstract byte[] ToByteArray();

        public void Send(IPEndPoint destination)
        {
            Assert.ParamIsNotNull("destination", destination);
            // The bytes are rebuilt on every call, so values appended after one send go out with
            // the next.
            byte[] bytes = ToByteArray();
            (client ?? UdpClient).Send(bytes, bytes.Length, destination);
        }
    }
}
