using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace FileTranClient.Tests
{
    /// <summary>The jobs of both windows, against the stand-in device (packets up to 256 bytes).</summary>
    [Collection("serial")]
    public class WindowTests
    {
        private readonly SerialLines lines;

        public WindowTests(SerialLines lines)
        {
            this.lines = lines;
        }

        [Theory, InlineData("Form1"), InlineData("Form2")]
        public void SendOBEX_DeliversFilesOfSeveralPacketsAndOfOnePacket(string form)
        {
            using (Window window = new Window(form))
            {
                string several = window.MakeFile("several.bin", 1000), one = window.MakeFile(form + "-one.bin", 100);
                // The device's printed lines pile up over the whole run, so counts are taken
                // before the send.
                int puts = lines.Count("<< 0x02");
                window.Send(lines.Port, @"C:\" + form + "-several.bin", several);
                // The device allows 256-byte packets, so a put carries at most 256 - 6 = 250 file
                // bytes. 1000 bytes therefore need at least four puts, and every one but the last
                // is a non-final 0x02.
                Assert.True(lines.Count("<< 0x02") - puts >= 3);
                // The device keeps only the part of the name after the last backslash, so
                // C:\Form1-several.bin is saved as Form1-several.bin.
                Assert.Equal(File.ReadAllBytes(several), File.ReadAllBytes(lines.Received(form + "-several.bin")));
                Assert.Equal(100, window.Get<ProgressBar>("progressBar1").Value);

                // With no destination the device gets the local file's name.
                window.Send(lines.Port, "", one);
                Assert.Equal(File.ReadAllBytes(one), File.ReadAllBytes(lines.Received(form + "-one.bin")));

                // Another port can be picked after a transfer.
                window.Get<ListBox>("listBox1").SelectedItem = lines.PeerPort;
                // No message box was noted during any step of the test.
                Assert.Empty(window.Messages);
            }
        }

        [Theory, InlineData("Form1"), InlineData("Form2")]
        public void SendOBEX_GivesUpWhenTheDeviceDoesNotAnswerTheConnect(string form)
        {
            using (Window window = new Window(form))
            using (SerialPort peer = lines.OpenPeer())
            {
                // A window that waited on would be freed by a refusal after ten seconds.
                bool late = false;
                ManualResetEvent done = new ManualResetEvent(false);
                // If the window has not finished connecting after ten seconds, this thread marks
                // the test late and refuses the connect with 0xC0, plus three extra bytes, so the
                // test cannot hang.
                new Thread(() => { if (!done.WaitOne(10000)) { late = true; peer.Write(new byte[] { 0xC0, 0x00, 0x03, 0, 0, 0 }, 0, 6); } }).Start();
                window.Get<ListBox>("listBox1").SelectedItem = lines.PeerPort;
                // PerformClick returns only when the click handler does, so late tells whether the
                // window gave up on its own before the refusal.
                window.Click("sendobex");
                done.Set();
                Assert.False(late);
                // Form1 reports through a message box. Form2 reports in its label, using the text
                // ConnectResponse keeps when the read times out.
                if (form == "Form1") Assert.Equal("Did not received response Ok from server.", window.Messages.Single());
                else Assert.Equal("The device did not answer.", window.Get<Label>("lblMessage").Text);
            }
        }

        [Fact]
        public void Form1_SendOBEX_TakesALongConnectAnswerWithTheLargestPacketSize()
        {
            using (Window window = new Window("Form1"))
            using (SerialPort peer = lines.OpenPeer())
            {
                // Packets up to 0xFFFF bytes, then a Connection Id and a Who header: 31 bytes.
                byte[] connected = new byte[] { 0xA0, 0x00, 0x1F, 0x10, 0x00, 0xFF, 0xFF, 0xCB, 0, 0, 0, 1, 0x4A, 0x00, 0x13 }.Concat(new byte[16]).ToArray();
                // The declared 31 bytes are 7 of connect fields, 5 of Connection Id (0xCB, a
                // four-byte header) and 3 + 16 = 19 of Who. The thread answers the connect and
                // then the one put that a 10-byte file needs.
                new Thread(() =>
                {
                    // When the window fails, the port closes under this thread, which then stops.
                    try { Answer(peer, connected); Answer(peer, 0xA0, 0x00, 0x03); } catch (Exception) { }
                }).Start();
                string file = window.MakeFile("long-answer.bin", 10);
                // The test passes when Send sees the success text within Window's 30-second limit;
                // nothing else is checked.
                window.Send(lines.PeerPort, "", file);
            }
        }

        /// <summary>Reads one packet at the peer's end and writes the answer.</summary>
        private static void Answer(SerialPort peer, params byte[] answer)
        {
            byte[] packet = new byte[3];
            int got = 0;
            while (got < packet.Length)
            {
                got += peer.Read(packet, got, packet.Length - got);
                // Each read asks for at most 3 - got bytes, so got reaches exactly 3. The buffer
                // then grows to the declared length, and the loop reads the rest of the packet,
                // which is dropped.
                if (got == 3) Array.Resize(ref packet, (packet[1] << 8) | packet[2]);
            }
            // The answer is written only after the whole packet has been consumed, so nothing of
            // it is left for the next Answer.
            peer.Write(answer, 0, answer.Length);
        }

        [Theory, InlineData("Form1"), InlineData("Form2")]
        public void Test1_ShowsTheFirstBytesOfThisRunsByteLog_AndASendStillWorksAfterIt(string form)
        {
            using (Window window = new Window(form))
            {
                window.Send(lines.Port, "first.bin", window.MakeFile("first.bin", 300));
                // The 80 packet asks for 1024-byte packets (0x0400), and the A0 answer grants 256
                // (0x0100). 300 bytes of first.bin do not fit, so the first put is a non-final 02
                // that fills exactly 256 bytes, whose length's high byte is 01.
                window.Click("Test1");
                // The connect packet, the device's answer, then the first put's opcode and length's high byte.
                Assert.Equal("80000710000400A00007100001000201", window.Messages.Single());

                // A second send after Test1 must still reach the device intact.
                string after = window.MakeFile(form + "-after.bin", 10);
                window.Send(lines.Port, "", after);
                Assert.Equal(File.ReadAllBytes(after), File.ReadAllBytes(lines.Received(form + "-after.bin")));
            }
        }

        [Theory, InlineData("Form1"), InlineData("Form2")]
        public void Disconnect_SendsTheDisconnectPacket(string form)
        {
            using (Window window = new Window(form))
            {
                window.Send(lines.Port, "", window.MakeFile("disconnect.bin", 10));
                // Taken after the send, so only the Disconnect click's 0x81 raises the count.
                int disconnects = lines.Count("<< 0x81");
                window.Click("disconnect");
                // The device prints << 0x81 when that packet arrives, so this waits for the packet
                // itself.
                window.Until(() => lines.Count("<< 0x81") > disconnects);
                Assert.Contains("Send packet 81", window.Get<Label>("lblMessage").Text);
            }
        }

        [Theory, InlineData("Form1"), InlineData("Form2")]
        public void Test_ShowsTheConnectAndDisconnectPacketsInHex(string form)
        {
            using (Window window = new Window(form))
            {
                // No port is picked, because Test only formats the packets: 04-00 is the 1024-byte
                // size the client asks for, and 81-00-03 is a disconnect of just three bytes.
                window.Click("test");
                Assert.Equal("Connect packet: 80-00-07-10-00-04-00" + Environment.NewLine + "Disconnect packet: 81-00-03", window.Messages.Single());
            }
        }

        [Theory, InlineData("Form1"), InlineData("Form2")]
        public void Clear_EmptiesTheMonitor(string form)
        {
            using (Window window = new Window(form))
            {
                // The sample text is set directly, so Clear is checked without a transfer.
                window.Get<TextBox>("monitor").Text = "80000710000400";
                window.Click("clear");
                Assert.Equal("", window.Get<TextBox>("monitor").Text);
            }
        }
    }
}
