/*
 * Checks TransferSerial in two ways. TransferSerialTests builds put packets and decodes connect
 * answers from byte arrays and temporary files alone. AnswerTests shares the SerialLines fixture:
 * it opens PeerPort as the client's port and writes the device's answers into the line's other
 * end, Peer, to see how Connect, ConnectResponse and Receive read and judge them. Being in the
 * serial collection, these tests run one at a time with the window tests that use the same lines.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Xunit;

namespace FileTranClient.Tests
{
    public class TransferSerialTests
    {
        /// <summary>
        /// Writes the bytes to a new, randomly named file in the temp folder and reopens it for
        /// reading, so PutPacket gets a FileStream with a real Name and Length.
        /// </summary>
        internal static FileStream Open(byte[] content)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".txt");
            File.WriteAllBytes(path, content);
            return new FileStream(path, FileMode.Open, FileAccess.Read);
        }

        /// <summary>
        /// Reads a two-byte big-endian OBEX length starting at offset at; for example, 0x00, 0x31
        /// gives 49.
        /// </summary>
        private static int Length(byte[] packet, int at)
        {
            return (packet[at] << 8) | packet[at + 1];
        }

        [Fact]
        public void PutPacket_SplitsTheFileToTheDevicesPacketSize_NamingItInTheFirst()
        {
            byte[] content = Enumerable.Range(0, 100).Select(i => (byte)i).ToArray();
            TransferSerial tra = new TransferSerial();
            // The low size byte of the connect answer is at index 6, so 0x00, 0x40 gives 64, which
            // becomes the packet size for every later PutPacket on tra.
            Assert.Equal(64, tra.DecodeReceivedA0(new byte[] { 0xA0, 0x00, 0x07, 0x10, 0x00, 0x00, 0x40 }, 6));
            using (FileStream file = Open(content))
            {
                // At 64 bytes, the first packet holds 3 bytes of opcode and length, a 7-byte Name
                // header (3 plus 4 for a and its null), a 5-byte Length header and a 3-byte Body
                // header. That leaves 64 - 18 = 46 file bytes, so the packet is exactly 64 bytes
                // and the Body header length is 49.
                byte[] first = tra.PutPacket("a", file.Name, file, 0);
                // Name "a" in UTF-16 big-endian with a null, Length 100, then a Body header.
                Assert.Equal(new byte[] { 0x02, 0x00, 0x40, 0x01, 0x00, 0x07, 0x00, 0x61, 0x00, 0x00, 0xC3, 0x00, 0x00, 0x00, 0x64, 0x48, 0x00, 0x31 }, first.Take(18));
                Assert.Equal(46, tra.chunkReadFile);
                List<byte> body = first.Skip(18).ToList();
                int read = tra.chunkReadFile;
                byte[] packet;
                do
                {
                    // Later packets carry no name or length, so each holds up to 64 - 6 = 58 file
                    // bytes. The 54 bytes left fit in one packet, which is final (0x82) with an
                    // End of Body header, so the loop ends after one pass.
                    packet = tra.PutPacket("a", file.Name, file, read);
                    Assert.Equal(packet.Length, Length(packet, 1));
                    Assert.True(packet.Length <= 64);
                    Assert.Equal(packet[0] == 0x82 ? 0x49 : 0x48, packet[3]);
                    // File data starts at index 6, after the opcode, the packet length and the
                    // header's id and length.
                    body.AddRange(packet.Skip(6));
                    read += tra.chunkReadFile;
                } while (packet[0] == 0x02);
                Assert.Equal(0x82, packet[0]);
                Assert.Equal(content, body);
            }
        }

        [Fact]
        public void PutPacket_OfAnEmptyFileIsOneFinalPacket_NamedAfterTheLocalFileWithoutADestination()
        {
            using (FileStream file = Open(new byte[0]))
            {
                TransferSerial tra = new TransferSerial();
                // An empty destination makes PutPacket use the local file's name. With no bytes
                // left to send, the first packet is already final.
                byte[] packet = tra.PutPacket("", file.Name, file, 0);
                string name = Path.GetFileName(file.Name) + "\0";
                Assert.Equal(0x82, packet[0]);
                Assert.Equal(name, System.Text.Encoding.BigEndianUnicode.GetString(packet, 6, Length(packet, 4) - 3));
                // The packet ends with a zero Length header and an End of Body header that holds
                // only its own three bytes.
                Assert.Equal(new byte[] { 0xC3, 0x00, 0x00, 0x00, 0x00, 0x49, 0x00, 0x03 }, packet.Skip(packet.Length - 8));
                Assert.Equal(0, tra.chunkReadFile);
            }
        }

        [Fact]
        public void DecodeReceivedA0_GivesNoSizeForAnotherCodeOrAShortAnswer()
        {
            TransferSerial tra = new TransferSerial();
            // An opcode other than 0xA0 gives 0, as does an answer too short to reach index 6. In
            // both cases the packet size stays as it was.
            Assert.Equal(0, tra.DecodeReceivedA0(new byte[] { 0xC0, 0x00, 0x07, 0x10, 0x00, 0x01, 0x00 }, 6));
            Assert.Equal(0, tra.DecodeReceivedA0(new byte[] { 0xA0, 0x00, 0x03 }, 6));
        }
    }

    /// <summary>TransferSerial reading the answers that a test writes at the other end of a line.</summary>
    [Collection("serial")]
    public class AnswerTests
    {
        private readonly SerialLines lines;

        public AnswerTests(SerialLines lines)
        {
            this.lines = lines;
        }

        private static void Write(Stream peer, params byte[] bytes)
        {
            peer.Write(bytes, 0, bytes.Length);
            peer.Flush();
        }

        [Fact]
        public void Answers_AreReadWholeAndJudgedByTheirCode_AfterStaleInputIsDropped()
        {
            // port is the client's end. peer writes at the other end through a one-byte buffer,
            // and Write flushes so each call reaches the line at once.
            using (SerialPort port = new SerialPort(lines.PeerPort) { ReadTimeout = 5000 })
            using (FileStream peer = new FileStream(lines.Peer, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1))
            {
                TransferSerial tra = new TransferSerial();
                // This answer is left over from before the connect, and the pause lets it reach
                // port. Connect opens the closed port, which discards that input, and builds the
                // connect packet without writing it.
                Write(peer, 0xA0, 0x00, 0x03);
                Thread.Sleep(100);
                Assert.True(tra.Connect(port));
                Assert.Equal(0, port.BytesToRead);
                Assert.Equal(tra.ConnectPacket(), tra.packet);

                // A connect answer that comes in two parts, taking the device's packet size.
                Write(peer, 0xA0, 0x00, 0x07);
                // The last four bytes arrive 200 ms later. ReadAnswer keeps reading until all 7
                // declared bytes are in, well within the 5000 ms timeout.
                new Thread(() => { Thread.Sleep(200); Write(peer, 0x10, 0x00, 0x00, 0x20); }).Start();
                Assert.True(tra.ConnectResponse(port));
                Assert.Equal(7, tra.packetLength);
                // The granted size 0x0020 now bounds puts. A 100-byte file's first packet is cut
                // at 32 bytes: 15 of header fields, 3 of Body header and 14 of data.
                using (FileStream file = TransferSerialTests.Open(new byte[100]))
                    Assert.Equal(32, tra.PutPacket("a", file.Name, file, 0).Length);

                // 0x90 means continue. 0xA0 ends the transfer without error text, and any other
                // code ends it with the code in the error text.
                Write(peer, 0x90, 0x00, 0x03);
                Assert.True(tra.Receive(port));
                Write(peer, 0xA0, 0x00, 0x03);
                Assert.False(tra.Receive(port));
                Write(peer, 0xC3, 0x00, 0x03);
                Assert.False(tra.Receive(port));
                Assert.Contains("0xC3", tra.ErrorMes());
                // ConnectResponse refuses any code but 0xA0.
                Write(peer, 0xC4, 0x00, 0x03);
                Assert.False(tra.ConnectResponse(port));
                Assert.Contains("0xC4", tra.ErrorMes());

                // The port stays open between sends; Connect drops what is left in it.
                Write(peer, 0xA0, 0x00, 0x03);
                // With the port already open, Connect only drops pending input; the pause lets the
                // stale answer arrive first.
                Thread.Sleep(100);
                Assert.True(tra.Connect(port));
                Assert.Equal(0, port.BytesToRead);
            }
        }

        [Fact]
        public void OpenSerialPort_FailsWithTheReason()
        {
            TransferSerial tra = new TransferSerial();
            // This path inside the run's temporary folder is not a file, so Open throws and its
            // message is kept.
            Assert.False(tra.OpenSerialPort(new SerialPort(lines.Folder + "/none")));
            Assert.NotEmpty(tra.ErrorMes());
        }
    }
}
