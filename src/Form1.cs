/*
 * Sends a user-chosen file over a serial port using OBEX-style packets built by TransferSerial.
 * The SendOBEX click opens the selected port, writes a connect packet and polls for a reply
 * starting with 0xA0 that carries a valid packet size. Only then does it pick the file and send
 * the first put packet. From then on the serial DataReceived handler drives the transfer: a 0x90
 * reply triggers the next put packet, and a 0xA0 reply ends it with a disconnect packet and a
 * reset of the transfer state. The open file, the streamRead offset and the
 * transfering/disconnected flags are shared between the UI thread and the serial event thread,
 * whose UI and log updates go through Invoke with the two delegates.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.IO.Ports;
namespace FileTranClient
{
    /// <summary>
    /// Summary description for Form1.
    /// </summary>
    public class Form1 : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Button disconnect;
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.Label destLabel;
        private System.Windows.Forms.TextBox destination;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label com;
        private System.Windows.Forms.ListBox listBox1;
        private System.Windows.Forms.Button sendobex;
        private System.IO.Ports.SerialPort serialPort2;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.Button test;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button Test1;
        private System.Windows.Forms.TextBox monitor;
        private System.Windows.Forms.Button clear;
        private System.Windows.Forms.Label label2;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private byte obex_conn = 0x80;
        private byte obex_disconn = 0x81;
        /// <summary>
        /// Response codes compared against the first byte of each reply: obex_ok ends the connect
        /// handshake or the transfer, obex_continue asks for the next put packet.
        /// </summary>
        private byte obex_ok = 0xA0;
        private byte obex_continue = 0x90;
        private byte obex_conn_flags = 0x00;
        /// <summary>
        /// Starts at 1024 and is replaced by the size decoded from a successful connect response.
        /// </summary>
        private int mPacketSize = 1024;
        private string destName;
        private string logByteFileName = @"C:\mybytelog.txt";
        private string logName = @"C:\mylog.txt";
        private string newLine = Environment.NewLine;
        FileStream fs;
        private string fileName;
        private FileStream file;
        private TransferSerial tra = null;
        /// <summary>
        /// Offset into the file of bytes already packed into put packets; it is passed to
        /// PutPacket, advanced by tra.chunkReadFile after each packet, and reset to zero by
        /// DisconnectService.
        /// </summary>
        private int streamRead = 0;
        int chunkReadFile = 0;
        bool confirm = false;
        int buffersize = 256;
        private byte[] buffer1;
        /// <summary>
        /// While false, DataReceived does nothing, which leaves the connect reply to be read by the
        /// polling in ReadResponsePacket6.
        /// </summary>
        bool transfering = false;
        /// <summary>
        /// Set by the Disconnect button so that DisconnectService does not write the disconnect
        /// packet a second time; cleared again at the next SendOBEX click.
        /// </summary>
        bool disconnected = false;
        int packetCount = 0;
        FileStream flog = null;
        FileStream fLogByte = null;
        public Form1()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            buffer1 = new byte[1024];
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.disconnect = new System.Windows.Forms.Button();
            this.lblMessage = new System.Windows.Forms.Label();
            this.destLabel = new System.Windows.Forms.Label();
            this.destination = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.com = new System.Windows.Forms.Label();
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.sendobex = new System.Windows.Forms.Button();
            this.serialPort2 = new System.IO.Ports.SerialPort(this.components);
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.test = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.Test1 = new System.Windows.Forms.Button();
            this.monitor = new System.Windows.Forms.TextBox();
            this.clear = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // disconnect
            // 
            this.disconnect.Location = new System.Drawing.Point(13, 152);
            this.disconnect.Name = "disconnect";
            this.disconnect.Size = new System.Drawing.Size(75, 23);
            this.disconnect.TabIndex = 29;
            this.disconnect.Text = "Disconnect";
            this.disconnect.UseVisualStyleBackColor = true;
            this.disconnect.Click += new System.EventHandler(this.disconnect_Click);
            // 
            // lblMessage
            // 
            this.lblMessage.AutoSize = true;
            this.lblMessage.Location = new System.Drawing.Point(10, 405);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(50, 13);
            this.lblMessage.TabIndex = 27;
            this.lblMessage.Text = "Message";
            // 
            // destLabel
            // 
            this.destLabel.AutoSize = true;
            this.destLabel.Location = new System.Drawing.Point(156, 8);
            this.destLabel.Name = "destLabel";
            this.destLabel.Size = new System.Drawing.Size(105, 13);
            this.destLabel.TabIndex = 26;
            this.destLabel.Text = "Destination file name";
            // 
            // destination
            // 
            this.destination.Location = new System.Drawing.Point(159, 24);
            this.destination.Name = "destination";
            this.destination.Size = new System.Drawing.Size(179, 20);
            this.destination.TabIndex = 25;
            this.destination.Text = "C:\\sample.txt";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(150, 237);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(0, 13);
            this.label5.TabIndex = 24;
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(13, 216);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(100, 23);
            this.progressBar1.TabIndex = 22;
            // 
            // com
            // 
            this.com.AutoSize = true;
            this.com.Location = new System.Drawing.Point(13, 9);
            this.com.Name = "com";
            this.com.Size = new System.Drawing.Size(98, 13);
            this.com.TabIndex = 20;
            this.com.Text = "Select a comm port";
            // 
            // listBox1
            // 
            this.listBox1.FormattingEnabled = true;
            this.listBox1.Location = new System.Drawing.Point(13, 25);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new System.Drawing.Size(120, 95);
            this.listBox1.TabIndex = 19;
            // 
            // sendobex
            // 
            this.sendobex.Location = new System.Drawing.Point(13, 128);
            this.sendobex.Name = "sendobex";
            this.sendobex.Size = new System.Drawing.Size(75, 23);
            this.sendobex.TabIndex = 23;
            this.sendobex.Text = "SendOBEX";
            this.sendobex.UseVisualStyleBackColor = true;
            this.sendobex.Click += new System.EventHandler(this.sendobex_Click);
            // 
            // serialPort2
            // 
            this.serialPort2.DtrEnable = true;
            this.serialPort2.RtsEnable = true;
            this.serialPort2.WriteTimeout = 1000;
            this.serialPort2.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(this.serialPort2_DataReceived);
            // 
            // test
            // 
            this.test.Location = new System.Drawing.Point(13, 308);
            this.test.Name = "test";
            this.test.Size = new System.Drawing.Size(75, 23);
            this.test.TabIndex = 30;
            this.test.Text = "Test";
            this.test.UseVisualStyleBackColor = true;
            this.test.Click += new System.EventHandler(this.test_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 372);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(46, 13);
            this.label1.TabIndex = 31;
            this.label1.Text = "QW 2006";
            // 
            // Test1
            // 
            this.Test1.Location = new System.Drawing.Point(14, 337);
            this.Test1.Name = "Test1";
            this.Test1.Size = new System.Drawing.Size(72, 23);
            this.Test1.TabIndex = 32;
            this.Test1.Text = "Test1";
            this.Test1.UseVisualStyleBackColor = true;
            this.Test1.Click += new System.EventHandler(this.Test1_Click);
            // 
            // monitor
            // 
            this.monitor.Location = new System.Drawing.Point(159, 51);
            this.monitor.Multiline = true;
            this.monitor.Name = "monitor";
            this.monitor.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.monitor.Size = new System.Drawing.Size(286, 334);
            this.monitor.TabIndex = 33;
            // 
            // clear
            // 
            this.clear.Location = new System.Drawing.Point(379, 382);
            this.clear.Name = "clear";
            this.clear.Size = new System.Drawing.Size(66, 23);
            this.clear.TabIndex = 34;
            this.clear.Text = "Clear";
            this.clear.UseVisualStyleBackColor = true;
            this.clear.Click += new System.EventHandler(this.clear_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(13, 430);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(241, 13);
            this.label2.TabIndex = 35;
            this.label2.Text = "Select a port (local service) and click SendOBEX.";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(482, 455);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.clear);
            this.Controls.Add(this.monitor);
            this.Controls.Add(this.Test1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.test);
            this.Controls.Add(this.disconnect);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.destLabel);
            this.Controls.Add(this.destination);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.com);
            this.Controls.Add(this.listBox1);
            this.Controls.Add(this.sendobex);
            this.Name = "Form1";
            this.Text = "FileTransClient";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Fills the port list with the names the system reports and opens the text log.
        /// </summary>
        private void Form1_Load(object sender, System.EventArgs e)
        {
            string[] ports = SerialPort.GetPortNames();
            foreach (string port in ports)
            {
                listBox1.Items.Add(port);
            }
            // OpenOrCreate does not truncate, so new log text overwrites an existing log from its
            // beginning.
            flog = new FileStream(logName, FileMode.OpenOrCreate, FileAccess.Write);
        }


        private void sendobex_Click(object sender, System.EventArgs e)
        {
            monitor.Text = "";
            progressBar1.Value = 0;

            // The connect handshake runs while transfering is still false, so the event handler
            // does not consume the connect reply.
            bool b = ConnectAndConfirm();
            if (!b) return;
            

            file = FileStreamToSend();
            if (file == null) return;//can not open file to send.


            // Both flags are set before the first put packet goes out, so the reply to it is
            // handled by ReceiveAndSend as a fresh transfer.
            transfering = true; disconnected = false;

            SendPutPacket(tra);
        }

        /// <summary>
        /// Open port, send connect packet and confirm A0.
        /// </summary>
        /// <returns></returns>
        private bool ConnectAndConfirm()
        {
            // Without a selected port there is nothing to open, so the method stops before
            // touching the port.
            if (listBox1.SelectedIndex<0) { System.Windows.Forms.MessageBox.Show("Select comm port!"); return false; }
            // A SerialPort cannot have its PortName changed while open, so a port left open by an
            // earlier transfer is closed first.
            if (serialPort2.IsOpen) serialPort2.Close();

            serialPort2.PortName = listBox1.SelectedItem.ToString().Trim();

            //open serial port.

            tra = new TransferSerial();
            bool a = tra.OpenSerialPort(serialPort2);
            if (!a)
            {
                System.Windows.Forms.MessageBox.Show("Cann't open serial port." + tra.ErrorMes()); return false;
            }
            this.com.Text = serialPort2.PortName;
            this.lblMessage.Text = "Connecting...";

            byte[] sendPacket;
            try
            {
                sendPacket = tra.ConnectPacket();
                serialPort2.Write(sendPacket, 0, sendPacket.Length);
                // Called on the UI thread, where Invoke runs LogByte directly before the response
                // is awaited.
                this.Invoke(new LabelWriteByte(this.LogByte), sendPacket, sendPacket.Length);

            }

            catch (Exception ce)
            {

                System.Windows.Forms.MessageBox.Show("Can not connect to remote service. (Remote not listen?)." + tra.ErrorMes() + ce.Message);
                return false;
            }
            this.lblMessage.Text = "Receiving confirm connect...";
            a = ReadResponsePacket6(tra);

            

            if (!a)
            {
                System.Windows.Forms.MessageBox.Show("Did not received response Ok from server.");
                return false;
            }

            return true;
        }



        private bool ReadResponsePacket6(TransferSerial tra)
        {
            // Waits up to five seconds for at least six bytes; a remote that does not answer, or
            // answers with fewer, fails the connect.
            int wait = 0;
            while (serialPort2.BytesToRead < 6) { if (wait++ == 500) return false; System.Threading.Thread.Sleep(10); }

            // The buffer holds seven bytes, so a single read takes at most the first seven bytes
            // of the connect response; the rest of a longer one is read below.
            byte[] recbuffer = new byte[7];
            int len = serialPort2.Read(recbuffer, 0, 7);

            this.Invoke(new LabelWriteByte(this.LogByte), recbuffer, len);
            // Only a reply whose first byte is 0xA0 counts as an accepted connection; any other
            // first byte returns false without a message box.
            if (recbuffer[0] == obex_ok)
            {
                //decode 0x82 0x7f 0xff mtu max limit. 
                int size = tra.DecodeReceivedA0(recbuffer, 6);

                // A size of zero or less from DecodeReceivedA0 means the response could not be
                // used, and the connection is reported as failed.
                if (size > 0)
                {
                    this.mPacketSize = size;

                    this.Invoke(new LabelWrite(this.LabelMes), @">>Connected. Clinet received packet A0 - success and send put-02 or 82. Transfering=true ");

                    this.lblMessage.Text = ">>Connection confirm. Start transfer...";

                    #region Response packet would be greater 255.An expanded packet.
                    // Bytes 1 and 2 of the response hold its length; OBEX sends it big-endian.
                    int responseLength = (recbuffer[1] << 8) | recbuffer[2];
                    // Reads the rest of a response longer than the bytes already read into a
                    // buffer of its own.
                    if (responseLength > len) len = serialPort2.Read(new byte[responseLength], 0, responseLength - len);

                    #endregion


                    // Returning true lets sendobex_Click go on to choose the file; transfering is
                    // still false at this point.
                    return true;
                }
                else
                {
                    this.lblMessage.Text = "Not connected.";
                    System.Windows.Forms.MessageBox.Show("Not connected. Error in response packet.Try again.");
                    return false;
                }
            }
            else return false;
        }


        /// <summary>
        /// Create a stream to send. Check.
        /// </summary>
        /// <returns>file</returns>
        private FileStream FileStreamToSend()
        {
            // The destination name is taken from the text box now and later passed to every put
            // packet.
            this.destName = this.destination.Text.Trim();

            this.openFileDialog1.FileName = "c:\\aaa.txt";
            this.openFileDialog1.Title = "Open";
            this.openFileDialog1.Multiselect = false;

            // If the dialog is cancelled, null is returned and the connected port stays open until
            // the next connect attempt closes it.
            if (this.openFileDialog1.ShowDialog() != DialogResult.OK) return null;

            string fn = this.openFileDialog1.FileName;
            FileInfo fi = new FileInfo(fn);
            // A typed name for a file that does not exist is opened with OpenOrCreate, which
            // creates it empty.
            if (!fi.Exists)
            {
                file = new FileStream(fn, FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read,1024,false);
            }
            else
            {
                file = new FileStream(fn, FileMode.Open, FileAccess.Read, FileShare.Read,1024,false);
            }
            fileName = fn;
            return file;

        }

        /// <summary>
        /// Create a put packet and send. Start transfer of file.
        /// </summary>
        /// <param name="tra"></param>
        private void SendPutPacket(TransferSerial tra)
        {
            // Errors while building or writing the first packet are only shown; transfering stays
            // true.
            try
            {
                this.transfering = true;
                this.confirm = true;
                this.CreatePutPacketAndSend(this.destName, this.fileName, this.file);
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show("Error:" + e.Message);
            }
        }

        private void CreatePutPacketAndSend(string destName, string fileName, FileStream file)
        {
            // PutPacket reads from the current streamRead offset. streamRead must be advanced only
            // after this call, so the next packet starts past the bytes just taken.
            byte[] sendPacket = tra.PutPacket(destName, fileName, file, this.streamRead);

            // For example, if the first call consumes 1000 bytes, streamRead goes from 0 to 1000
            // and the next packet reads from offset 1000.
            this.streamRead += tra.chunkReadFile;

            serialPort2.Write(sendPacket, 0, sendPacket.Length);
            this.packetCount++;
            // Invoke marshals the message to the UI thread, since this method also runs on the
            // serial event thread.
            this.Invoke(new LabelWrite(this.LabelMes), "<< put packet with destination file name:" + destName + "file length: " + file.Length.ToString() + "stream read: " + this.streamRead.ToString());
            this.Invoke(new LabelWriteByte(this.LogByte), sendPacket, sendPacket.Length);
        }

        /// <summary>
        /// Descript response packet from client and send a put packet. Usually is 90  or A0.
        /// </summary>
        private void serialPort2_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            // SerialPort raises DataReceived on a secondary thread, so this handler and everything
            // it calls run off the UI thread.
            if(this.transfering) this.ReceiveAndSend();
        }

        private void ReceiveAndSend()
        {
            while (serialPort2.BytesToRead < 3) System.Threading.Thread.Sleep(10);
            // A single read takes at most 1024 bytes, and only the first byte is inspected below.
            byte[] recbuffer = new byte[1024];
            Stream stream = serialPort2.BaseStream;
            // The short pause lets more of the reply arrive before the read.
            System.Threading.Thread.Sleep(10);
            int streamLength = stream.Read(recbuffer, 0, recbuffer.Length); 
            this.Invoke(new LabelWriteByte(this.LogByte), recbuffer, streamLength);

            //if success is response of last packet8 and disconnect service. 
            if (recbuffer[0] == obex_ok && this.disconnected)
            {
                // This branch is reached after the user's Disconnect, and DisconnectService then
                // skips rewriting the disconnect packet.
                this.Invoke(new LabelWrite(this.LabelMes),">>Client received success 0xA0 when disconnected. File length:" + this.file.Length.ToString()+" read:"+this.streamRead.ToString());
                this.DisconnectService();
            }
            else if (recbuffer[0] == obex_ok)
            {
                // Any other 0xA0 reply during a transfer is taken as the server accepting the
                // final packet, and the session is closed.
                this.Invoke(new LabelWrite(this.LabelMes), ">>Client received success 0xA0 when at end of file. File length:" + this.file.Length.ToString() + " read:" + this.streamRead.ToString());
                this.DisconnectService();

            }
            else if (recbuffer[0] == obex_continue) //send a new put packet.
            {
                this.confirm = true;                                                       
                // When all bytes have been sent, for example streamRead 2048 of a 2048-byte file,
                // a further 0x90 sends nothing and the next reply is awaited; replies starting
                // with other bytes are ignored entirely.
                if (this.streamRead >= this.file.Length)
                {
                    return;
                } //file end.

                this.Invoke(new LabelWrite(this.LabelMes), ">>Client recceive continue (packet 0x90) and send new put packet." + this.file.Length.ToString() + " read:" + this.streamRead.ToString()); 
                this.CreatePutPacketAndSend(this.destName, this.fileName, this.file);
            }
        }

        /// <summary>
        /// Runs on the UI thread through Invoke. It shows the text, appends it to the text log and
        /// updates the progress bar.
        /// </summary>
        private void LabelMes(string ltext)
        {
            this.lblMessage.Text = ltext;

            if(this.flog ==null) this.flog = new FileStream(this.logName, FileMode.OpenOrCreate, FileAccess.Write);
            // ASCIIEncoding turns any non-ASCII character into a question mark.
            byte[] b = (new ASCIIEncoding()).GetBytes(ltext + this.newLine);

            this.flog.Write(b, 0, b.Length);

            //progress bar
            int percent = 0;
            // streamRead is checked first, so file is not touched before a transfer or after
            // DisconnectService resets streamRead. With 512 of 2048 bytes read, 51200 / 2048 gives
            // 25 percent; the long multiplication avoids int overflow on large files.
            if (this.streamRead > 0 && this.file.Length > 0)
                percent = System.Convert.ToInt16((this.streamRead * 100L) / this.file.Length);
            this.progressBar1.Value = percent;
        }

        private void LogByte(byte[] bWrite, int byteLen)
        {
            // FileMode.Create empties the byte log the first time it is used in a run, and
            // FileShare.Read lets Test1 read it while it stays open.
            if (this.fLogByte == null) this.fLogByte = new FileStream(this.logByteFileName, FileMode.Create, FileAccess.Write, FileShare.Read);
            this.fLogByte.Write(bWrite, 0, byteLen);

            // Each call starts its hex dump after two new lines.
            string s = this.newLine + this.newLine;
            for (int n = 0; n < byteLen; n++)
            {
                s += String.Format("{0:X2}", bWrite[n]);
                // Hex text is moved into the monitor in chunks with no line break added. With a
                // two-character new line, the first flush comes after 39 bytes, at 4 + 78 = 82
                // characters.
                if (s.Length > 80)
                {
                    this.monitor.Text += s;
                    s = "";
                }
            }
            if(s.Length>0) this.monitor.Text += s;
        }

        /// <summary>
        /// Called from the serial event thread once the transfer is over. It sends the disconnect
        /// packet if needed, stops the transfer and resets the file state; the port stays open.
        /// </summary>
        private void DisconnectService()
        {
            this.Invoke(new LabelWrite(this.LabelMes), "<< Confirm disconect packet 81. Disconnected.");

            byte[] sendPacket = tra.DisconnectPacket();
            // After the user's Disconnect the packet is already out, so it is not written again.
            if (!this.disconnected) serialPort2.Write(sendPacket, 0, sendPacket.Length);

            this.Invoke(new LabelWrite(this.LabelMes), "Disconnected.  Send packet 81. Send confirm A0.File transfer sucessfull.");
            this.Invoke(new LabelWriteByte(this.LogByte), sendPacket, sendPacket.Length);
            // Clearing the flag makes later replies on the port be ignored.
            this.transfering = false;
            this.file.Close();
            // Resetting streamRead and the file fields means the next transfer starts at offset
            // zero with a newly chosen file.
            this.fileName = null; file = null; this.chunkReadFile = 0; this.streamRead = 0; this.fs = null;

        }
        private void disconnect_Click(object sender, System.EventArgs e)
        {
            // The packet is only written if a port was opened by an earlier connect.
            if (serialPort2.IsOpen)
            {
                byte[] sendPacket = tra.DisconnectPacket();
                serialPort2.Write(sendPacket, 0, sendPacket.Length);
                this.Invoke(new LabelWrite(this.LabelMes), "Disconnected.  Send packet 81. Send confirm A0");
                // The next 0xA0 reply then goes through the disconnected branch of ReceiveAndSend.
                this.disconnected = true;
            }
        }



        /// <summary>
        /// Shows the text from a fresh TransferSerial, independent of any transfer in progress.
        /// </summary>
        private void test_Click(object sender, System.EventArgs e)
        {
            TransferSerial tra = new TransferSerial();
            System.Windows.Forms.MessageBox.Show(tra.Mes());
        }

        private void Test1_Click(object sender, System.EventArgs e)
        {
            // The byte logger may hold the log open for writing, so its bytes are flushed and the
            // log is opened in a share mode that allows that writer.
            if (this.fLogByte != null) this.fLogByte.Flush();
            // FileMode.Open throws if no byte log has been created yet.
            FileStream fread = new FileStream(this.logByteFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            byte[] fileByte = new byte[16];
            // At most the first 16 bytes of the log are read and shown as hex.
            int n = fread.Read(fileByte, 0, fileByte.Length);
            fread.Close();
            string s = "";
            foreach (byte b in fileByte.Take(n))
            {
                s += String.Format("{0:X2}", b) ;
            }
            MessageBox.Show(s);
        }



        /// <summary>
        /// Clears only the monitor box; neither log file is changed.
        /// </summary>
        private void clear_Click(object sender, System.EventArgs e)
        {
            this.monitor.Text = "";
        }

        /// <summary>
        /// These delegates are passed to Invoke so that LabelMes and LogByte always run on the UI
        /// thread.
        /// </summary>
        public delegate void LabelWrite(string ltext);
        public delegate void LabelWriteByte(byte[] bWrite, int byteLen);


    }
}
