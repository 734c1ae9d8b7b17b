using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ConductorConnect
{
    /* <summary>An OSC 1.0 message: the address, the type tags and the
        int32, float64 and string arguments.</summary> */
    public class OscMessage : OscPacket
    {
        private readonly string address;

        // The source names the sending end; the packet goes out through the client's socket
        public OscMessage(IPEndPoint sourceEndPoint, string address, UdpClient client) : base(client)
        {
            Assert.ParamIsNotNull(address);
            Assert.IsTrue("address", address.StartsWith("/"));
            this.address = address;
        }

        /* <summary>The size of an info message with this address, carrying a
            "handled/total" count of up to three digits each and these names.</summary> */
        public static int GetEstimatedPacketSize(string address, string[] names)
        {
            // Built only to be measured, never sent, so it takes no endpoint and no client.
            OscMessage message = new OscMessage(null, address, null);
            // Seven characters, the widest count, so the estimate holds for any count up to
            // 999/999.
            message.Append("000/000");
            foreach (string name in names)
            {
                message.Append(name);
            }
            return message.ToByteArray().Length;
        }

        public override byte[] ToByteArray()
        {
            string typeTags = ",";
            List<byte> arguments = new List<byte>();
            foreach (object value in data)
            {
                // Any value that is neither int nor double goes to the string branch, and its cast
                // there fails unless it is a string.
                if (value is int integer)
                {
                    typeTags += "i";
                    byte[] bytes = new byte[4];
                    BinaryPrimitives.WriteInt32BigEndian(bytes, integer);
                    arguments.AddRange(bytes);
                }
                else if (value is double number)
                {
                    typeTags += "d";
                    byte[] bytes = new byte[8];
                    BinaryPrimitives.WriteDoubleBigEndian(bytes, number);
                    arguments.AddRange(bytes);
                }
                else
                {
                    typeTags += "s";
                    arguments.AddRange(Padded((string)value));
                }
            }

            // OSC order is address, then type tags, then arguments. Arguments are already
            // multiples of 4 bytes, so nothing goes between them.
            List<byte> packet = new List<byte>(Padded(address));
            packet.AddRange(Padded(typeTags));
            packet.AddRange(arguments);
            return packet.ToArray();
        }

        // NUL-terminated, then NUL-padded to a multiple of 4 bytes
        private static byte[] Padded(string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            // This always adds at least one NUL: "/a" (2 bytes) becomes 4, and "abcd" (4) becomes
            // 8.
            Array.Resize(ref bytes, (bytes.Length / 4 + 1) * 4);
            return bytes;
        }
    }
}
