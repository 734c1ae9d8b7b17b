// Stand-in for the Conductor program, not Conductor itself: listens on 127.0.0.1 at the port given and
// prints each datagram that reaches it on one line, the OSC address and then its arguments.
using System;
using System.Buffers.Binary;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ConductorReceiver
{
    public static class Receiver
    {
        public static void Main(string[] args)
        {
            UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Loopback, int.Parse(args[0])));
            Console.WriteLine("Listening on 127.0.0.1:" + args[0]);
            IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                Console.WriteLine(Decode(client.Receive(ref sender)));
            }
        }

        public static string Decode(byte[] datagram)
        {
            string notOsc = "not an OSC message: " + Encoding.ASCII.GetString(datagram);
            try
            {
                int offset = 0;
                string address = ReadString(datagram, ref offset);
                string typeTags = ReadString(datagram, ref offset);
                if (!address.StartsWith('/') || !typeTags.StartsWith(','))
                {
                    return notOsc;
                }
                StringBuilder line = new StringBuilder(address);
                foreach (char tag in typeTags.Substring(1))
                {
                    line.Append(' ');
                    switch (tag)
                    {
                        case 'i':
                            line.Append(BinaryPrimitives.ReadInt32BigEndian(datagram.AsSpan(offset)));
                            offset += 4;
                            break;
                        case 'd':
                            line.Append(BinaryPrimitives.ReadDoubleBigEndian(datagram.AsSpan(offset)).ToString(CultureInfo.InvariantCulture));
                            offset += 8;
                            break;
                        case 's':
                            line.Append(ReadString(datagram, ref offset));
                            break;
                        default:
                            return notOsc;
                    }
                }
                return line.ToString();
            }
            catch (ArgumentOutOfRangeException)
            {
                return notOsc;
            }
        }

        private static string ReadString(byte[] datagram, ref int offset)
        {
            int end = Array.IndexOf(datagram, (byte)0, offset);
            string text = Encoding.ASCII.GetString(datagram, offset, end - offset);
            offset = (end / 4 + 1) * 4;
            return text;
        }
    }
}
