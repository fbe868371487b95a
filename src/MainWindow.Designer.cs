namespace SWTOR_Predownloader
{
    partial class MainWindow
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainWindow));
            this.directoryText = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.Console = new System.Windows.Forms.RichTextBox();
            this.buttonLive = new System.Windows.Forms.Button();
            this.buttonPTS = new System.Windows.Forms.Button();
            this.downloadProgress = new System.Windows.Forms.ProgressBar();
            this.downloadWorker = new System.ComponentModel.BackgroundWorker();
            this.downloadLabel = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.browseButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // directoryText
            // 
            this.directoryText.Location = new System.Drawing.Point(119, 121);
            this.directoryText.Name = "directoryText";
            this.directoryText.Size = new System.Drawing.Size(352, 20);
            this.directoryText.TabIndex = 0;
            this.directoryText.TextChanged += new System.EventHandler(this.directoryText_TextChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(11, 121);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(102, 26);
            this.label1.TabIndex = 1;
            this.label1.Text = "SWTOR\r\nInstallation Directory";
            // 
            // Console
            // 
            this.Console.Location = new System.Drawing.Point(14, 160);
            this.Console.Name = "Console";
            this.Console.ReadOnly = true;
            this.Console.Size = new System.Drawing.Size(539, 90);
            this.Console.TabIndex = 2;
            this.Console.Text = "Use at your own risk!\nVersion 0.1 Pre-downloader";
            this.Console.TextChanged += new System.EventHandler(this.Console_TextChanged);
            // 
            // buttonLive
            // 
            this.buttonLive.Enabled = false;
            this.buttonLive.Location = new System.Drawing.Point(357, 261);
            this.buttonLive.Name = "buttonLive";
            this.buttonLive.Size = new System.Drawing.Size(95, 23);
            this.buttonLive.TabIndex = 4;
            this.buttonLive.Text = "Download Live";
            this.buttonLive.UseVisualStyleBackColor = true;
            this.buttonLive.Click += new System.EventHandler(this.buttonLive_Click);
            // 
            // buttonPTS
            // 
            this.buttonPTS.Enabled = false;
            this.buttonPTS.Location = new System.Drawing.Point(458, 261);
            this.buttonPTS.Name = "buttonPTS";
            this.buttonPTS.Size = new System.Drawing.Size(95, 23);
            this.buttonPTS.TabIndex = 5;
            this.buttonPTS.Text = "Download PTS";
            this.buttonPTS.UseVisualStyleBackColor = true;
            this.buttonPTS.Click += new System.EventHandler(this.buttonPTS_Click);
            // 
            // downloadProgress
            // 
            this.downloadProgress.Enabled = false;
            this.downloadProgress.Location = new System.Drawing.Point(14, 261);
            this.downloadProgress.Name = "downloadProgress";
            this.downloadProgress.Size = new System.Drawing.Size(337, 23);
            this.downloadProgress.TabIndex = 6;
            // 
            // downloadWorker
            // 
            this.downloadWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.downloadWorker_DoWork);
            this.downloadWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.OnDownloadThreadDone);
            // 
            // downloadLabel
            // 
            this.downloadLabel.AutoSize = true;
            this.downloadLabel.Location = new System.Drawing.Point(14, 291);
            this.downloadLabel.Name = "downloadLabel";
            this.downloadLabel.Size = new System.Drawing.Size(145, 13);
            this.downloadLabel.TabIndex = 7;
            this.downloadLabel.Text = "Download Progress: Stopped";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Image = global::SWTOR_Predownloader.Properties.Resources.taldaRelBanner;
            this.label2.Location = new System.Drawing.Point(4, 9);
            this.label2.MaximumSize = new System.Drawing.Size(550, 100);
            this.label2.MinimumSize = new System.Drawing.Size(550, 100);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(550, 100);
            this.label2.TabIndex = 8;
            // 
            // browseButton
            // 
            this.browseButton.Image = ((System.Drawing.Image)(resources.GetObject("browseButton.Image")));
            this.browseButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.browseButton.Location = new System.Drawing.Point(478, 121);
            this.browseButton.Name = "browseButton";
            this.browseButton.Size = new System.Drawing.Size(75, 23);
            this.browseButton.TabIndex = 3;
            this.browseButton.Text = "Browse";
            this.browseButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.browseButton.UseVisualStyleBackColor = true;
            this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
            // 
            // MainWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(566, 311);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.downloadLabel);
            this.Controls.Add(this.downloadProgress);
            this.Controls.Add(this.buttonPTS);
            this.Controls.Add(this.buttonLive);
            this.Controls.Add(this.browseButton);
            this.Controls.Add(this.Console);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.directoryText);
            this.Icon = global::SWTOR_Predownloader.Properties.Resources.logo_32x32_transparent;
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(582, 350);
            this.MinimumSize = new System.Drawing.Size(582, 350);
            this.Name = "MainWindow";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "SWTOR Pre-downloader";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox directoryText;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.RichTextBox Console;
        private System.Windows.Forms.Button browseButton;
        private System.Windows.Forms.Button buttonLive;
        private System.Windows.Forms.Button buttonPTS;
        private System.Windows.Forms.ProgressBar downloadProgress;
        private System.ComponentModel.BackgroundWorker downloadWorker;
        private System.Windows.Forms.Label downloadLabel;
        private System.Windows.Forms.Label label2;
    }
}
