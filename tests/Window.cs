using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace FileTranClient.Tests
{
    /// <summary>
    /// One window driven as a user would, with its logs in a folder of its own. The file dialog it
    /// opens is answered with File, and each message box by noting its text in Messages and
    /// pressing OK.
    /// </summary>
    public sealed class Window : IDisposable
    {
        public readonly Form Form;
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "window-" + Guid.NewGuid().ToString("N"));
        public readonly List<string> Messages = new List<string>();
        public string File;
        private readonly System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 20 };

        public Window(string name)
        {
            Directory.CreateDirectory(Folder);
            Environment.CurrentDirectory = Folder;
            Form = name == "Form1" ? (Form)new Form1() : new Form2();
            Form.Show();
            answer.Tick += Answer;
            answer.Start();
        }

        public T Get<T>(string name) where T : Control
        {
            return (T)Form.Controls.Find(name, true)[0];
        }

        public void Click(string button)
        {
            Get<Button>(button).PerformClick();
        }

        /// <summary>Writes a file of random bytes into the window's folder and gives its path.</summary>
        public string MakeFile(string name, int length)
        {
            byte[] bytes = new byte[length];
            new Random(length).NextBytes(bytes);
            string path = Path.Combine(Folder, name);
            System.IO.File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>Picks the port, sends the file and waits until the window has disconnected.</summary>
        public void Send(string port, string destination, string file)
        {
            Get<ListBox>("listBox1").SelectedItem = port;
            Get<TextBox>("destination").Text = destination;
            File = file;
            Click("sendobex");
            Until(() => Get<Label>("lblMessage").Text.EndsWith("File transfer sucessfull."));
        }

        public void Until(Func<bool> done)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(clock.Elapsed.TotalSeconds < 30, "Timed out; the window says: " + Get<Label>("lblMessage").Text);
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        private void Answer(object sender, EventArgs e)
        {
            foreach (Form open in Application.OpenForms.Cast<Form>().Where(open => open != Form).ToArray())
            {
                FieldInfo text = open.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (text != null) Messages.Add((string)text.GetValue(open));
                else open.Controls.OfType<ComboBox>().First(box => box.DropDownStyle == ComboBoxStyle.DropDown).Text = File;
                open.Controls.OfType<Button>().First(button => button.Text == "OK" || button.Text == "Open").PerformClick();
            }
        }

        public void Dispose()
        {
            answer.Stop();
            Form.Close();
        }
    }
}
