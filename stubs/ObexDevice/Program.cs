// Stand-in for the OBEX device (a phone or another OBEX server) on the far end of the serial
// line. It answers connect, put and disconnect, saves each file it is sent and prints a line for
// each packet. Usage: ObexDevice.exe PORT FOLDER [PACKETSIZE], PORT being its end of the pair.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ObexDevice
{
    static class Program
    {
        static void Main(string[] args)
        {
            string folder = args[1];
            int packetSize = args.Length > 2 ? int.Parse(args[2]) : 256;
            Directory.CreateDirectory(folder);
            // One stream each way: a FileStream that reads and writes a terminal writes back what it read.
            FileStream port = new FileStream(args[0], FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            FileStream reply = new FileStream(args[0], FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            string name = null;
            List<byte> body = new List<byte>();
            Console.WriteLine("OBEX device on " + args[0] + ", packets up to " + packetSize + " bytes, saving into " + folder);
            while (true)
            {
                byte[] packet = ReadPacket(port);
                if (packet == null) return;
                Console.WriteLine("<< 0x{0:X2}, {1} bytes", packet[0], packet.Length);
                byte code = 0xA0;
                if (packet[0] == 0x80 || packet[0] == 0x81) body.Clear();
                if (packet[0] == 0x80)
                {
                    Answer(reply, new byte[] { 0xA0, 0x00, 0x07, 0x10, 0x00, (byte)(packetSize >> 8), (byte)packetSize });
                    continue;
                }
                else if (packet[0] == 0x02 || packet[0] == 0x82)
                {
                    ReadHeaders(packet, ref name, body);
                    if (packet[0] == 0x02) code = 0x90;
                    else
                    {
                        string path = Path.Combine(folder, name.Substring(name.LastIndexOfAny(new[] { '\\', '/' }) + 1));
                        File.WriteAllBytes(path, body.ToArray());
                        Console.WriteLine("saved " + path + ", " + body.Count + " bytes");
                        body.Clear();
                        name = null;
                    }
                }
                else if (packet[0] != 0x81) code = 0xD1;
                Answer(reply, new byte[] { code, 0x00, 0x03 });
            }
        }

        /// <summary>
        /// Headers by their type's two high bits: text or bytes with two length bytes, one byte, four bytes.
        /// </summary>
        static void ReadHeaders(byte[] packet, ref string name, List<byte> body)
        {
            for (int i = 3; i < packet.Length; )
            {
                byte id = packet[i];
                int kind = id & 0xC0;
                int length = kind == 0x80 ? 2 : kind == 0xC0 ? 5 : (packet[i + 1] << 8) | packet[i + 2];
                if (id == 0x01) name = Encoding.BigEndianUnicode.GetString(packet, i + 3, length - 3).TrimEnd('\0');
                else if (id == 0x48 || id == 0x49) for (int j = i + 3; j < i + length; j++) body.Add(packet[j]);
                i += length;
            }
        }

        static byte[] ReadPacket(Stream port)
        {
            byte[] head = new byte[3];
            if (!ReadFully(port, head, 0, 3)) return null;
            byte[] packet = new byte[Math.Max((head[1] << 8) | head[2], 3)];
            Array.Copy(head, packet, 3);
            return ReadFully(port, packet, 3, packet.Length - 3) ? packet : null;
        }

        static bool ReadFully(Stream port, byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int n;
                try { n = port.Read(buffer, offset, count); }
                catch (IOException) { return false; }
                if (n <= 0) return false;
                offset += n;
                count -= n;
            }
            return true;
        }

        static void Answer(Stream port, byte[] answer)
        {
            port.Write(answer, 0, answer.Length);
            port.Flush();
            Console.WriteLine(">> 0x{0:X2}", answer[0]);
        }
    }
}
