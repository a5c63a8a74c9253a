using System;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Windows.Forms;

namespace FileTranClient
{
    /// <summary>
    /// Builds and reads the OBEX packets that the forms exchange with the device over a serial port.
    /// Every OBEX length is two bytes, big-endian, and counts the whole packet or header.
    /// </summary>
    public class TransferSerial
    {
        private const byte obex_conn = 0x80;
        private const byte obex_disconn = 0x81;
        private const byte obex_put = 0x02;
        private const byte obex_put_final = 0x82;
        private const byte obex_continue = 0x90;
        private const byte obex_ok = 0xA0;
        private const byte obex_version = 0x10;
        private const byte obex_conn_flags = 0x00;
        private const byte header_name = 0x01;
        private const byte header_length = 0xC3;
        private const byte header_body = 0x48;
        private const byte header_end_of_body = 0x49;
        private const int clientPacketSize = 1024;

        /// <summary>The last packet built or the last answer read.</summary>
        public byte[] packet;
        public int packetLength;
        /// <summary>File bytes carried by the last put packet.</summary>
        public int chunkReadFile;
        public string fileName;

        private int packetSize = clientPacketSize;
        private string error = "";

        public bool OpenSerialPort(SerialPort port)
        {
            try
            {
                port.Open();
                port.DiscardInBuffer();
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Opens the port unless it is open, drops stale input and builds the connect packet.
        /// </summary>
        public bool Connect(SerialPort port)
        {
            if (port.IsOpen) port.DiscardInBuffer();
            else if (!OpenSerialPort(port))
            {
                MessageBox.Show("Cann't open serial port." + error);
                return false;
            }
            packet = ConnectPacket();
            packetLength = packet.Length;
            return true;
        }

        public string ErrorMes()
        {
            return error;
        }

        public byte[] ConnectPacket()
        {
            return new byte[] { obex_conn, 0x00, 0x07, obex_version, obex_conn_flags, clientPacketSize >> 8, clientPacketSize & 0xFF };
        }

        public byte[] DisconnectPacket()
        {
            return new byte[] { obex_disconn, 0x00, 0x03 };
        }

        /// <summary>
        /// The largest packet the device takes, from its connect answer; last is the index of the low byte.
        /// </summary>
        public int DecodeReceivedA0(byte[] response, int last)
        {
            if (response.Length <= last || response[0] != obex_ok) return 0;
            int size = (response[last - 1] << 8) | response[last];
            if (size > 0) packetSize = size;
            return size;
        }

        /// <summary>
        /// A put packet with the file's bytes from streamRead on, as many as fit the device's packet
        /// size. The first one also names the file and gives its length; the one that reaches the end
        /// of the file is final.
        /// </summary>
        public byte[] PutPacket(string destName, string fileName, FileStream file, int streamRead)
        {
            MemoryStream stream = new MemoryStream();
            stream.Write(new byte[3], 0, 3);
            if (streamRead == 0)
            {
                string name = String.IsNullOrEmpty(destName) ? Path.GetFileName(fileName) : destName;
                byte[] text = Encoding.BigEndianUnicode.GetBytes(name + "\0");
                WriteHeader(stream, header_name, text);
                long length = file.Length;
                stream.Write(new byte[] { header_length, (byte)(length >> 24), (byte)(length >> 16), (byte)(length >> 8), (byte)length }, 0, 5);
            }
            long left = file.Length - streamRead;
            int room = packetSize - (int)stream.Length - 3;
            chunkReadFile = (int)Math.Min(left, room);
            byte[] body = new byte[chunkReadFile];
            file.Seek(streamRead, SeekOrigin.Begin);
            for (int got = 0; got < chunkReadFile; ) got += file.Read(body, got, chunkReadFile - got);
            bool last = chunkReadFile == left;
            WriteHeader(stream, last ? header_end_of_body : header_body, body);

            byte[] result = stream.ToArray();
            result[0] = last ? obex_put_final : obex_put;
            result[1] = (byte)(result.Length >> 8);
            result[2] = (byte)result.Length;
            return result;
        }

        private static void WriteHeader(Stream stream, byte id, byte[] value)
        {
            int length = value.Length + 3;
            stream.WriteByte(id);
            stream.WriteByte((byte)(length >> 8));
            stream.WriteByte((byte)length);
            stream.Write(value, 0, value.Length);
        }

        /// <summary>
        /// Builds the same packet as PutPacket and keeps it in packet; the caller writes it to the port.
        /// </summary>
        public void CreatePutPacketAndSend(SerialPort port, string destName, string fileName, FileStream file, int streamRead)
        {
            packet = PutPacket(destName, fileName, file, streamRead);
            packetLength = packet.Length;
        }

        /// <summary>
        /// Reads the answer to a put: true for continue (0x90); success (0xA0) or any other code ends the transfer.
        /// </summary>
        public bool Receive(SerialPort port)
        {
            ReadAnswer(port);
            if (packet[0] == obex_continue) return true;
            if (packet[0] != obex_ok) error = String.Format("Device answered 0x{0:X2}.", packet[0]);
            return false;
        }

        /// <summary>
        /// Reads an answer that must be success (0xA0), taking the device's packet size from a connect answer;
        /// false also when it does not come within the port's read timeout.
        /// </summary>
        public bool ConnectResponse(SerialPort port)
        {
            try
            {
                ReadAnswer(port);
            }
            catch (TimeoutException)
            {
                error = "The device did not answer.";
                return false;
            }
            if (packet[0] != obex_ok)
            {
                error = String.Format("Device answered 0x{0:X2}, not 0xA0.", packet[0]);
                return false;
            }
            if (packetLength >= 7) DecodeReceivedA0(packet, 6);
            return true;
        }

        /// <summary>
        /// Reads one whole answer into packet: the opcode and length first, then the rest, as it comes in.
        /// </summary>
        private void ReadAnswer(SerialPort port)
        {
            byte[] head = new byte[3];
            ReadFully(port, head, 0, 3);
            packetLength = Math.Max((head[1] << 8) | head[2], 3);
            packet = new byte[packetLength];
            Array.Copy(head, packet, 3);
            ReadFully(port, packet, 3, packetLength - 3);
        }

        private static void ReadFully(SerialPort port, byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int n = port.Read(buffer, offset, count);
                offset += n;
                count -= n;
            }
        }

        /// <summary>
        /// Asks for the file to send and opens it for reading; null when the dialog is cancelled.
        /// </summary>
        public FileStream FileStreamToSend(string destination)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.FileName = "c:\\aaa.txt";
            dialog.Title = "Open";
            dialog.Multiselect = false;
            if (dialog.ShowDialog() != DialogResult.OK) return null;

            fileName = dialog.FileName;
            return new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read, 1024, false);
        }

        /// <summary>
        /// A check without a device: the connect and disconnect packets, in hex.
        /// </summary>
        public string Mes()
        {
            return "Connect packet: " + BitConverter.ToString(ConnectPacket()) + Environment.NewLine
                + "Disconnect packet: " + BitConverter.ToString(DisconnectPacket());
        }
    }
}
