/*
 * Sends a file over the chosen serial port, one packet at a time, using a TransferSerial object to
 * build and parse packets. The Send handler writes a connect packet and waits for the reply, then
 * writes the first put packet with a chunk of the file taken from offset streamRead. If bytes
 * remain, it sets transfering, and each DataReceived event then reads the device's reply and,
 * while Receive succeeds, writes the next put packet. Once the file is done, DisconnectService
 * writes the disconnect packet and resets the file, offset and flag the two threads share. Every
 * logged packet goes through Invoke to the UI thread as raw bytes in a byte log and as hex in the
 * monitor box.
 */
using System;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.IO.Ports;




namespace FileTranClient
{
    public partial class Form2 : Form
    {
        
        /// <summary>
        /// Copied from the destination box at send time, so every later put packet from
        /// DataReceived carries the same name even if the box is edited.
        /// </summary>
        private string destName;
        private string fileName;
        /// <summary>
        /// Opened by FileStreamToSend and closed and set to null by DisconnectService; LabelMes
        /// reads its Length only while streamRead is above zero.
        /// </summary>
        FileStream file;
        private byte[] buffer1;
        private string logByteFileName = @"C:\mybytelog.txt";

        private string logName = @"C:\mylog.txt";
        private string newLine = Environment.NewLine;
        /// <summary>
        /// Both delegate types exist so LabelMes and LogByte can be run through Invoke, because
        /// DataReceived is raised on a thread other than the UI thread.
        /// </summary>
        private delegate void LabelWrite(string ltext);
        private delegate void LabelWriteByte(byte[] bWrite,int byteLen);

        private TransferSerial tra=null;
        /// <summary>
        /// Byte offset into the file of the next chunk; each put adds tra.chunkReadFile, and
        /// DisconnectService sets it back to zero.
        /// </summary>
        private int streamRead = 0;
        /// <summary>
        /// Gate for DataReceived: while false, incoming data is not read there. It is set only when
        /// the first put leaves part of the file unsent.
        /// </summary>
        private bool transfering = false;
        private bool disconnected = false;
        /// <summary>
        /// Opened with OpenOrCreate, so text is written from the start of any existing log, over
        /// its old contents.
        /// </summary>
        FileStream flog=null;
        /// <summary>
        /// Created on first use with FileMode.Create, which empties any earlier byte log.
        /// </summary>
        FileStream fLogByte = null;
        
        public Form2()
        {
            InitializeComponent();
            buffer1 = new byte[1024];
            // The port keeps this name until an entry in the list box is selected.
            serialPort1.PortName = "COM0";
        }

        /// <summary>
        /// Each press makes a new TransferSerial and clears the monitor and progress bar. If
        /// Connect fails, the handler returns with "Connecting..." still shown.
        /// </summary>
        private void sendobex_Click(object sender, EventArgs e)
        {
            monitor.Text = "";
            progressBar1.Value = 0;
            lblMessage.Text = "Connecting...";
            tra = new TransferSerial();
            bool r = tra.Connect(serialPort1);
            if (! r) return;
            com.Text = serialPort1.PortName;
            // Writes the whole packet array, while the byte log below records only packetLength
            // bytes of it.
            serialPort1.Write(tra.packet, 0, tra.packet.Length);
            LabelWriteByte l = new LabelWriteByte(LogByte);
            object[] a = new object[2];
            a[0]=tra.packet;
            a[1]=tra.packetLength;
            this.Invoke(l, a);

            // The device has five seconds to answer the connect.
            serialPort1.ReadTimeout = 5000;
            r = tra.ConnectResponse(serialPort1);
            // Reads return to waiting with no time limit, which is how the end-of-file reply and
            // the reads in DataReceived behave.
            serialPort1.ReadTimeout = SerialPort.InfiniteTimeout;
            if (!r)
            {
                lblMessage.Text = tra.ErrorMes();
                return;
            }
            LabelWriteByte ll = new LabelWriteByte(LogByte);
            a = new object[2];
            a[0] = tra.packet;
            a[1] = tra.packetLength;
            this.Invoke(ll, a);

            lblMessage.Text = "Connected.";
            // With no file stream the handler returns and shows nothing beyond "Connected.".
            file = tra.FileStreamToSend(destination.Text.Trim());
            if (file==null ) return;
            fileName = tra.fileName;
            destName = destination.Text.Trim();
            disconnected = false;
            // The put is logged from its own reference: once transfering is set, DataReceived may
            // read the device's answer into tra.packet.
            byte[] put = null;
            try
            {
                tra.CreatePutPacketAndSend(serialPort1, destName, fileName, file,streamRead);
                put = tra.packet;
                serialPort1.Write(tra.packet, 0, tra.packetLength);
                streamRead += tra.chunkReadFile;
                // Example: for a 2500-byte file sent 1000 bytes at a time, streamRead becomes
                // 1000, 1500 bytes remain, and the rest of the transfer is driven by DataReceived.
                if (file.Length - streamRead > 0) transfering = true;
            }
            catch (Exception ex)  
            {
                MessageBox.Show("Error:" + ex.Message);                
                file.Close();
                return;
            }
            LabelWrite l2 = new LabelWrite(LabelMes);
            a = new object[1];
            a[0] = "<< put packet with destination file name:" + destName +"file length: " + file.Length.ToString() + "stream read: " + streamRead.ToString() ;
            this.Invoke(l2, a);

            LabelWriteByte l3 = new LabelWriteByte(LogByte);
            a = new object[2];
            a[0] = put;
            a[1] = put.Length;
            this.Invoke(l3, a);

            // When the whole file fit in the first put, transfering stayed false, so the device's
            // reply is read here and the session is closed at once.
            if (file.Length - streamRead <= 0)
            {
                r = tra.ConnectResponse(serialPort1);
                if (!r)
                {
                    lblMessage.Text = tra.ErrorMes();
                    return;
                }
                LabelWriteByte l4 = new LabelWriteByte(LogByte);
                a = new object[2];
                a[0] = tra.packet;
                a[1] = tra.packetLength;
                this.Invoke(l4, a);

                lblMessage.Text = "End file transfer.";
                DisconnectService();
            }
        }

        /// <summary>
        /// Each event reads one reply. A false result from Receive ends the transfer; true means
        /// the next chunk is sent from the current streamRead.
        /// </summary>
        private void serialPort1_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (transfering)
            {
                // success receive 0xa0, position put packet
                bool s = tra.Receive(serialPort1);
                LabelWrite lw = new LabelWrite(LabelMes);
                object[] a = new object[1];
                if (disconnected) a[0] = ">>Client received success 0xA0 when at end of file and disconnected. File length:" + file.Length.ToString() + " read:" + streamRead.ToString();
                else a[0] = ">>Client received success 0xA0 when at end of file. ";
                this.Invoke(lw, a);
                LabelWriteByte ll = new LabelWriteByte(LogByte);
                a = new object[2];
                a[0] = tra.packet;
                a[1] = tra.packetLength;
                this.Invoke(ll, a);

                if (!s)
                {
                    LabelWrite le = new LabelWrite(LabelMes);
                    a = new object[1];
                    a[0] = "End file transfer.";
                    this.Invoke(le, a);
                    DisconnectService();
                    return;
                }
                LabelWrite lc = new LabelWrite(LabelMes);
                a = new object[1];
                a[0] = ">>Client recceive continue (packet 0x90) and send new put packet." + file.Length.ToString() + " read:" + streamRead.ToString();
                this.Invoke(lc, a);
                // Packs the chunk that starts at streamRead; the offset moves on only after the
                // packet is written.
                tra.CreatePutPacketAndSend(serialPort1, destName, fileName, file, streamRead);
                serialPort1.Write(tra.packet, 0, tra.packetLength);
                streamRead += tra.chunkReadFile;
                LabelWriteByte l = new LabelWriteByte(LogByte);
                a = new object[2];
                a[0] = tra.packet;
                a[1] = tra.packetLength;
                this.Invoke(l, a);


            }

        }
        /// <summary>
        /// Sends the disconnect packet unless the user's Disconnect has, logs it, then resets the
        /// transfer state so the next Send starts again from offset zero with no file open.
        /// </summary>
        private void DisconnectService()
        {
            LabelWrite l1 = new LabelWrite(LabelMes);
            object[] a = new object[1];
            a[0] = "<< Confirm disconect packet 81. Disconnected.";
            this.Invoke(l1, a);
            byte[]b=tra.DisconnectPacket();
            // After the user's Disconnect the packet is already out, so it is not written again.
            if (!disconnected) serialPort1.Write(b, 0, b.Length);   
            LabelWrite l2 = new LabelWrite(LabelMes);
            a = new object[1];
            a[0] = ">>Disconnected.  Send packet 81. Send confirm A0.File transfer sucessfull.";
            this.Invoke(l2, a);
            LabelWriteByte l = new LabelWriteByte(LogByte);          
            a = new object[2];
            a[0] = b;
            a[1] = b.Length;
            this.Invoke(l, a);

            // Clearing transfering first means any later DataReceived event ignores incoming data
            // until the next Send sets the flag again.
            transfering = false;
            file.Close();
            file.Dispose();
            fileName = null;
            file = null;
            streamRead = 0;
        }
        private void disconnect_Click(object sender, EventArgs e)
        {
            if (serialPort1.IsOpen)
            {
                byte[] b = tra.DisconnectPacket();
                serialPort1.Write(b, 0, b.Length);   
                LabelWrite l = new LabelWrite(LabelMes);
                object[] a = new object[1];
                a[0] = ">>Disconnected.  Send packet 81. Send confirm A0";
                this.Invoke(l, a);
                // Changes the wording DataReceived logs, and keeps DisconnectService from writing
                // the packet again. The transfer keeps running until Receive reports the end.
                disconnected = true;
            }           
        }

        private void Form2_Load(object sender, EventArgs e)
        {
            
            // The list is filled once, at load; ports added later do not appear.
            string[] ports = SerialPort.GetPortNames();
            foreach (string port in ports)
            {
                
                listBox1.Items.Add(port);
            }
            flog = new FileStream(logName, FileMode.OpenOrCreate, FileAccess.Write);
        }

        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SerialPort does not allow PortName to change while the port is open, so the port is
            // closed before the new name is set.
            if (serialPort1.IsOpen) serialPort1.Close();
            serialPort1.PortName = listBox1.SelectedItem.ToString().Trim();
        }

        /// <summary>
        /// Shows the text returned by TransferSerial.Mes in a message box, with no port involved.
        /// </summary>
        private void test_Click(object sender, EventArgs e)
        {
            TransferSerial t = new TransferSerial();
            MessageBox.Show(t.Mes());
        }

        /// <summary>
        /// Runs on the UI thread through Invoke: it sets the status label, appends the text as
        /// ASCII with a line break to the text log, and updates the progress bar.
        /// </summary>
        private void LabelMes(string ltext)
        {
            lblMessage.Text = ltext;
            if (flog == null) flog = new FileStream(logName, FileMode.OpenOrCreate, FileAccess.Write);
            byte[] b = (new System.Text.ASCIIEncoding()).GetBytes(ltext + newLine);
            flog.Write(b, 0, b.Length);
            int percent = 0;
            // The 100L makes the product a long, so large files do not overflow int. Example: 512
            // of 2048 bytes gives 51200 / 2048 = 25 percent.
            if ((streamRead > 0) && (file.Length>0) ) percent =  Convert.ToInt16( (streamRead*100L)/file.Length);
            progressBar1.Value = percent;
           

        }
        /// <summary>
        /// Appends bytes to the byte log and as two-digit hex to the monitor. Example: bytes 80 00
        /// 07 add two line breaks followed by "800007".
        /// </summary>
        private void LogByte(byte[]bWrite, int byteLen)
        {
            // log byte send from serial port
            if (fLogByte == null) fLogByte = new FileStream(logByteFileName, FileMode.Create, FileAccess.Write, FileShare.Read);
            fLogByte.Write(bWrite, 0, byteLen);
            
            string s = newLine + newLine;
            int j = 0;
            for(j=0;j<byteLen;j++)
            {
              s += String.Format("{0:X2}",bWrite[j] );
              // Once the pending text passes 80 characters it is added to the monitor and started
              // again; no line break is put between these pieces.
              if (s.Length > 80)
              {
                  monitor.Text += s;
                  s = "";
              } 
            }
            if (s.Length > 0) monitor.Text += s;
        }

        /// <summary>
        /// Shows the first 16 bytes of the byte log in hex, or fewer if the log is shorter.
        /// </summary>
        private void Test1_Click(object sender, EventArgs e)
        {
            // Flushing first makes sure the bytes that are still buffered in fLogByte are in the
            // file before it is read.
            if (fLogByte != null) fLogByte.Flush();
            // FileShare.ReadWrite is needed because fLogByte may still hold the file open for
            // writing.
            FileStream fread = new FileStream(logByteFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            byte[] fileByte = new byte[16];
            int n = fread.Read(fileByte, 0, fileByte.Length);
            fread.Close();
            string s = "";
            for (int j = 0; j < n; j++) s += String.Format("{0:X2}", fileByte[j]);
            MessageBox.Show(s);
               
        }
        /// <summary>
        /// Only the monitor box is cleared; neither log file is changed.
        /// </summary>
        private void clear_Click(object sender, EventArgs e)
        {
            monitor.Text = "";
        }

        


    }

}
