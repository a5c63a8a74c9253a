namespace FileTranClient
{
    partial class Form2
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.label2 = new System.Windows.Forms.Label();
            this.clear = new System.Windows.Forms.Button();
            this.monitor = new System.Windows.Forms.TextBox();
            this.Test1 = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.test = new System.Windows.Forms.Button();
            this.disconnect = new System.Windows.Forms.Button();
            this.lblMessage = new System.Windows.Forms.Label();
            this.destLabel = new System.Windows.Forms.Label();
            this.destination = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.com = new System.Windows.Forms.Label();
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.sendobex = new System.Windows.Forms.Button();
            this.serialPort1 = new System.IO.Ports.SerialPort(this.components);
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(13, 434);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(241, 13);
            this.label2.TabIndex = 50;
            this.label2.Text = "Select a port (local service) and click SendOBEX.";
            // 
            // clear
            // 
            this.clear.Location = new System.Drawing.Point(379, 386);
            this.clear.Name = "clear";
            this.clear.Size = new System.Drawing.Size(66, 23);
            this.clear.TabIndex = 49;
            this.clear.Text = "Clear";
            this.clear.UseVisualStyleBackColor = true;
            this.clear.Click += new System.EventHandler(this.clear_Click);
            // 
            // monitor
            // 
            this.monitor.Location = new System.Drawing.Point(159, 55);
            this.monitor.Multiline = true;
            this.monitor.Name = "monitor";
            this.monitor.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.monitor.Size = new System.Drawing.Size(286, 334);
            this.monitor.TabIndex = 48;
            // 
            // Test1
            // 
            this.Test1.Location = new System.Drawing.Point(14, 341);
            this.Test1.Name = "Test1";
            this.Test1.Size = new System.Drawing.Size(72, 23);
            this.Test1.TabIndex = 47;
            this.Test1.Text = "Test1";
            this.Test1.UseVisualStyleBackColor = true;
            this.Test1.Click += new System.EventHandler(this.Test1_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 376);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(46, 13);
            this.label1.TabIndex = 46;
            this.label1.Text = "QX 2006";
            // 
            // test
            // 
            this.test.Location = new System.Drawing.Point(13, 312);
            this.test.Name = "test";
            this.test.Size = new System.Drawing.Size(75, 23);
            this.test.TabIndex = 45;
            this.test.Text = "Test";
            this.test.UseVisualStyleBackColor = true;
            this.test.Click += new System.EventHandler(this.test_Click);
            // 
            // disconnect
            // 
            this.disconnect.Location = new System.Drawing.Point(13, 156);
            this.disconnect.Name = "disconnect";
            this.disconnect.Size = new System.Drawing.Size(75, 23);
            this.disconnect.TabIndex = 44;
            this.disconnect.Text = "Disconnect";
            this.disconnect.UseVisualStyleBackColor = true;
            this.disconnect.Click += new System.EventHandler(this.disconnect_Click);
            // 
            // lblMessage
            // 
            this.lblMessage.AutoSize = true;
            this.lblMessage.Location = new System.Drawing.Point(10, 409);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(50, 13);
            this.lblMessage.TabIndex = 43;
            this.lblMessage.Text = "Message";
            // 
            // destLabel
            // 
            this.destLabel.AutoSize = true;
            this.destLabel.Location = new System.Drawing.Point(156, 12);
            this.destLabel.Name = "destLabel";
            this.destLabel.Size = new System.Drawing.Size(105, 13);
            this.destLabel.TabIndex = 42;
            this.destLabel.Text = "Destination file name";
            // 
            // destination
            // 
            this.destination.Location = new System.Drawing.Point(159, 28);
            this.destination.Name = "destination";
            this.destination.Size = new System.Drawing.Size(179, 20);
            this.destination.TabIndex = 41;
            this.destination.Text = "C:\\beldetor.txt";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(150, 241);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(0, 13);
            this.label5.TabIndex = 40;
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(13, 220);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(100, 23);
            this.progressBar1.TabIndex = 38;
            // 
            // com
            // 
            this.com.AutoSize = true;
            this.com.Location = new System.Drawing.Point(13, 13);
            this.com.Name = "com";
            this.com.Size = new System.Drawing.Size(98, 13);
            this.com.TabIndex = 37;
            this.com.Text = "Select a comm port";
            // 
            // listBox1
            // 
            this.listBox1.FormattingEnabled = true;
            this.listBox1.Location = new System.Drawing.Point(13, 29);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new System.Drawing.Size(120, 95);
            this.listBox1.TabIndex = 36;
            this.listBox1.SelectedIndexChanged += new System.EventHandler(this.listBox1_SelectedIndexChanged);
            // 
            // sendobex
            // 
            this.sendobex.Location = new System.Drawing.Point(13, 132);
            this.sendobex.Name = "sendobex";
            this.sendobex.Size = new System.Drawing.Size(75, 23);
            this.sendobex.TabIndex = 39;
            this.sendobex.Text = "SendOBEX";
            this.sendobex.UseVisualStyleBackColor = true;
            this.sendobex.Click += new System.EventHandler(this.sendobex_Click);
            // 
            // serialPort1
            // 
            this.serialPort1.WriteTimeout = 3000;
            this.serialPort1.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(this.serialPort1_DataReceived);
            // 
            // Form2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(469, 457);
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
            this.Name = "Form2";
            this.Text = "File transfer serial client";
            this.Load += new System.EventHandler(this.Form2_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button clear;
        private System.Windows.Forms.TextBox monitor;
        private System.Windows.Forms.Button Test1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button test;
        private System.Windows.Forms.Button disconnect;
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.Label destLabel;
        private System.Windows.Forms.TextBox destination;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label com;
        private System.Windows.Forms.ListBox listBox1;
        private System.Windows.Forms.Button sendobex;
        private System.IO.Ports.SerialPort serialPort1;
    }
}
