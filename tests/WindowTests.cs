using System;
using System.IO;
using System.Linq;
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
                int puts = lines.Count("<< 0x02");
                window.Send(lines.Port, @"C:\" + form + "-several.bin", several);
                Assert.True(lines.Count("<< 0x02") - puts >= 3);
                Assert.Equal(File.ReadAllBytes(several), File.ReadAllBytes(lines.Received(form + "-several.bin")));
                Assert.Equal(100, window.Get<ProgressBar>("progressBar1").Value);

                // With no destination the device gets the local file's name.
                window.Send(lines.Port, "", one);
                Assert.Equal(File.ReadAllBytes(one), File.ReadAllBytes(lines.Received(form + "-one.bin")));

                // Another port can be picked after a transfer.
                window.Get<ListBox>("listBox1").SelectedItem = lines.PeerPort;
                Assert.Empty(window.Messages);
            }
        }

        [Theory, InlineData("Form1"), InlineData("Form2")]
        public void Test1_ShowsTheFirstBytesOfThisRunsByteLog_AndASendStillWorksAfterIt(string form)
        {
            using (Window window = new Window(form))
            {
                window.Send(lines.Port, "first.bin", window.MakeFile("first.bin", 300));
                window.Click("Test1");
                // The connect packet, the device's answer, then the first put's opcode and length's high byte.
                Assert.Equal("80000710000400A00007100001000201", window.Messages.Single());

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
                int disconnects = lines.Count("<< 0x81");
                window.Click("disconnect");
                window.Until(() => lines.Count("<< 0x81") > disconnects);
                Assert.Contains("Send packet 81", window.Get<Label>("lblMessage").Text);
            }
        }

        [Theory, InlineData("Form1"), InlineData("Form2")]
        public void Test_ShowsTheConnectAndDisconnectPacketsInHex(string form)
        {
            using (Window window = new Window(form))
            {
                window.Click("test");
                Assert.Equal("Connect packet: 80-00-07-10-00-04-00" + Environment.NewLine + "Disconnect packet: 81-00-03", window.Messages.Single());
            }
        }

        [Theory, InlineData("Form1"), InlineData("Form2")]
        public void Clear_EmptiesTheMonitor(string form)
        {
            using (Window window = new Window(form))
            {
                window.Get<TextBox>("monitor").Text = "80000710000400";
                window.Click("clear");
                Assert.Equal("", window.Get<TextBox>("monitor").Text);
            }
        }
    }
}
