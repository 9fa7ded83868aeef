using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace ScanDemo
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
            this.components = new System.ComponentModel.Container();
            this.StartScnBtn = new System.Windows.Forms.Button();
            this.scannedImageBox = new System.Windows.Forms.PictureBox();
            this.partScanBtn = new System.Windows.Forms.Button();
            this.nextImageBtn = new System.Windows.Forms.Button();
            this.paperLbl = new System.Windows.Forms.Label();
            this.paperStatusTm = new System.Windows.Forms.Timer(this.components);
            this.rejectBtn = new System.Windows.Forms.Button();
            this.loadBtn = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.PreviousImageBtn = new System.Windows.Forms.Button();
            this.groupBoxColorDepth = new System.Windows.Forms.GroupBox();
            this.radioButtonFullColour = new System.Windows.Forms.RadioButton();
            this.radioButtonGrayScale = new System.Windows.Forms.RadioButton();
            this.radioButtonBW = new System.Windows.Forms.RadioButton();
            this.groupBoxDPI = new System.Windows.Forms.GroupBox();
            this.radioButton300DPI = new System.Windows.Forms.RadioButton();
            this.radioButton200DPI = new System.Windows.Forms.RadioButton();
            this.groupBoxSensitivity = new System.Windows.Forms.GroupBox();
            this.labelLight = new System.Windows.Forms.Label();
            this.numericUpDownLight = new System.Windows.Forms.NumericUpDown();
            this.labelBW = new System.Windows.Forms.Label();
            this.numericUpDownBWThreshold = new System.Windows.Forms.NumericUpDown();
            this.labelGamma = new System.Windows.Forms.Label();
            this.numericUpDownGamma = new System.Windows.Forms.NumericUpDown();
            this.CalibrateBtn = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.scannedImageBox)).BeginInit();
            this.panel1.SuspendLayout();
            this.groupBoxColorDepth.SuspendLayout();
            this.groupBoxDPI.SuspendLayout();
            this.groupBoxSensitivity.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownLight)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownBWThreshold)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownGamma)).BeginInit();
            this.SuspendLayout();
            // 
            // StartScnBtn
            // 
            this.StartScnBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.StartScnBtn.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.StartScnBtn.Location = new System.Drawing.Point(704, 869);
            this.StartScnBtn.Name = "StartScnBtn";
            this.StartScnBtn.Size = new System.Drawing.Size(70, 36);
            this.StartScnBtn.TabIndex = 0;
            this.StartScnBtn.Text = "Ready for Scan";
            this.StartScnBtn.UseVisualStyleBackColor = true;
            this.StartScnBtn.Click += new System.EventHandler(this.StartScnBtn_Click);
            // 
            // scannedImageBox
            // 
            this.scannedImageBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.scannedImageBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.scannedImageBox.Location = new System.Drawing.Point(5, 5);
            this.scannedImageBox.Name = "scannedImageBox";
            this.scannedImageBox.Size = new System.Drawing.Size(756, 758);
            this.scannedImageBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.scannedImageBox.TabIndex = 1;
            this.scannedImageBox.TabStop = false;
            // 
            // partScanBtn
            // 
            this.partScanBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.partScanBtn.Location = new System.Drawing.Point(704, 827);
            this.partScanBtn.Name = "partScanBtn";
            this.partScanBtn.Size = new System.Drawing.Size(70, 36);
            this.partScanBtn.TabIndex = 2;
            this.partScanBtn.Text = "Start Part Scan";
            this.partScanBtn.UseVisualStyleBackColor = true;
            this.partScanBtn.Click += new System.EventHandler(this.partScanBtn_Click);
            // 
            // nextImageBtn
            // 
            this.nextImageBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.nextImageBtn.Enabled = false;
            this.nextImageBtn.Location = new System.Drawing.Point(616, 827);
            this.nextImageBtn.Name = "nextImageBtn";
            this.nextImageBtn.Size = new System.Drawing.Size(70, 36);
            this.nextImageBtn.TabIndex = 3;
            this.nextImageBtn.Text = "Show Next Image";
            this.nextImageBtn.UseVisualStyleBackColor = true;
            this.nextImageBtn.Click += new System.EventHandler(this.nextImageBtn_Click);
            // 
            // paperLbl
            // 
            this.paperLbl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.paperLbl.Location = new System.Drawing.Point(12, 7);
            this.paperLbl.Name = "paperLbl";
            this.paperLbl.Size = new System.Drawing.Size(754, 26);
            this.paperLbl.TabIndex = 4;
            this.paperLbl.Text = "No Paper";
            this.paperLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // paperStatusTm
            // 
            this.paperStatusTm.Tick += new System.EventHandler(this.paperStatusTm_Tick);
            // 
            // rejectBtn
            // 
            this.rejectBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.rejectBtn.Location = new System.Drawing.Point(526, 869);
            this.rejectBtn.Name = "rejectBtn";
            this.rejectBtn.Size = new System.Drawing.Size(70, 36);
            this.rejectBtn.TabIndex = 5;
            this.rejectBtn.Text = "Reject Paper";
            this.rejectBtn.UseVisualStyleBackColor = true;
            this.rejectBtn.Click += new System.EventHandler(this.rejectBtn_Click);
            // 
            // loadBtn
            // 
            this.loadBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.loadBtn.Location = new System.Drawing.Point(526, 827);
            this.loadBtn.Name = "loadBtn";
            this.loadBtn.Size = new System.Drawing.Size(70, 36);
            this.loadBtn.TabIndex = 6;
            this.loadBtn.Text = "Fake CPU  Load";
            this.loadBtn.UseVisualStyleBackColor = true;
            this.loadBtn.Click += new System.EventHandler(this.loadBtn_Click);
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.scannedImageBox);
            this.panel1.Location = new System.Drawing.Point(4, 41);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(2);
            this.panel1.Size = new System.Drawing.Size(770, 770);
            this.panel1.TabIndex = 7;
            // 
            // PreviousImageBtn
            // 
            this.PreviousImageBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.PreviousImageBtn.Enabled = false;
            this.PreviousImageBtn.Location = new System.Drawing.Point(616, 869);
            this.PreviousImageBtn.Name = "PreviousImageBtn";
            this.PreviousImageBtn.Size = new System.Drawing.Size(70, 36);
            this.PreviousImageBtn.TabIndex = 8;
            this.PreviousImageBtn.Text = "Show Last Image";
            this.PreviousImageBtn.UseVisualStyleBackColor = true;
            this.PreviousImageBtn.Click += new System.EventHandler(this.PreviousImageBtn_Click);
            // 
            // groupBoxColorDepth
            // 
            this.groupBoxColorDepth.Controls.Add(this.radioButtonFullColour);
            this.groupBoxColorDepth.Controls.Add(this.radioButtonGrayScale);
            this.groupBoxColorDepth.Controls.Add(this.radioButtonBW);
            this.groupBoxColorDepth.Location = new System.Drawing.Point(4, 818);
            this.groupBoxColorDepth.Name = "groupBoxColorDepth";
            this.groupBoxColorDepth.Size = new System.Drawing.Size(110, 91);
            this.groupBoxColorDepth.TabIndex = 9;
            this.groupBoxColorDepth.TabStop = false;
            this.groupBoxColorDepth.Text = "Colour Depth";
            // 
            // radioButtonFullColour
            // 
            this.radioButtonFullColour.AutoSize = true;
            this.radioButtonFullColour.Checked = true;
            this.radioButtonFullColour.Location = new System.Drawing.Point(11, 66);
            this.radioButtonFullColour.Name = "radioButtonFullColour";
            this.radioButtonFullColour.Size = new System.Drawing.Size(84, 17);
            this.radioButtonFullColour.TabIndex = 2;
            this.radioButtonFullColour.TabStop = true;
            this.radioButtonFullColour.Text = "24 bit Colour";
            this.radioButtonFullColour.UseVisualStyleBackColor = true;
            this.radioButtonFullColour.CheckedChanged += new System.EventHandler(this.radioButtonFullColour_CheckedChanged);
            // 
            // radioButtonGrayScale
            // 
            this.radioButtonGrayScale.AutoSize = true;
            this.radioButtonGrayScale.Location = new System.Drawing.Point(11, 42);
            this.radioButtonGrayScale.Name = "radioButtonGrayScale";
            this.radioButtonGrayScale.Size = new System.Drawing.Size(98, 17);
            this.radioButtonGrayScale.TabIndex = 1;
            this.radioButtonGrayScale.Text = "8 Bit GrayScale";
            this.radioButtonGrayScale.UseVisualStyleBackColor = true;
            this.radioButtonGrayScale.CheckedChanged += new System.EventHandler(this.radioButtonGrayScale_CheckedChanged);
            // 
            // radioButtonBW
            // 
            this.radioButtonBW.AutoSize = true;
            this.radioButtonBW.Location = new System.Drawing.Point(11, 19);
            this.radioButtonBW.Name = "radioButtonBW";
            this.radioButtonBW.Size = new System.Drawing.Size(72, 17);
            this.radioButtonBW.TabIndex = 0;
            this.radioButtonBW.Text = "1 Bit B/W";
            this.radioButtonBW.UseVisualStyleBackColor = true;
            this.radioButtonBW.CheckedChanged += new System.EventHandler(this.radioButtonBW_CheckedChanged);
            // 
            // groupBoxDPI
            // 
            this.groupBoxDPI.Controls.Add(this.radioButton300DPI);
            this.groupBoxDPI.Controls.Add(this.radioButton200DPI);
            this.groupBoxDPI.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBoxDPI.Location = new System.Drawing.Point(134, 818);
            this.groupBoxDPI.Name = "groupBoxDPI";
            this.groupBoxDPI.Size = new System.Drawing.Size(110, 91);
            this.groupBoxDPI.TabIndex = 10;
            this.groupBoxDPI.TabStop = false;
            this.groupBoxDPI.Text = "DPI";
            // 
            // radioButton300DPI
            // 
            this.radioButton300DPI.AutoSize = true;
            this.radioButton300DPI.Location = new System.Drawing.Point(7, 42);
            this.radioButton300DPI.Name = "radioButton300DPI";
            this.radioButton300DPI.Size = new System.Drawing.Size(64, 17);
            this.radioButton300DPI.TabIndex = 1;
            this.radioButton300DPI.Text = "300 DPI";
            this.radioButton300DPI.UseVisualStyleBackColor = true;
            this.radioButton300DPI.CheckedChanged += new System.EventHandler(this.radioButton300DPI_CheckedChanged);
            // 
            // radioButton200DPI
            // 
            this.radioButton200DPI.AutoSize = true;
            this.radioButton200DPI.Checked = true;
            this.radioButton200DPI.Location = new System.Drawing.Point(7, 19);
            this.radioButton200DPI.Name = "radioButton200DPI";
            this.radioButton200DPI.Size = new System.Drawing.Size(64, 17);
            this.radioButton200DPI.TabIndex = 0;
            this.radioButton200DPI.TabStop = true;
            this.radioButton200DPI.Text = "200 DPI";
            this.radioButton200DPI.UseVisualStyleBackColor = true;
            this.radioButton200DPI.CheckedChanged += new System.EventHandler(this.radioButton200DPI_CheckedChanged);
            // 
            // groupBoxSensitivity
            // 
            this.groupBoxSensitivity.Controls.Add(this.labelLight);
            this.groupBoxSensitivity.Controls.Add(this.numericUpDownLight);
            this.groupBoxSensitivity.Controls.Add(this.labelBW);
            this.groupBoxSensitivity.Controls.Add(this.numericUpDownBWThreshold);
            this.groupBoxSensitivity.Controls.Add(this.labelGamma);
            this.groupBoxSensitivity.Controls.Add(this.numericUpDownGamma);
            this.groupBoxSensitivity.Location = new System.Drawing.Point(266, 818);
            this.groupBoxSensitivity.Name = "groupBoxSensitivity";
            this.groupBoxSensitivity.Size = new System.Drawing.Size(140, 91);
            this.groupBoxSensitivity.TabIndex = 11;
            this.groupBoxSensitivity.TabStop = false;
            this.groupBoxSensitivity.Text = "Sensitivity";
            // 
            // labelLight
            // 
            this.labelLight.AutoSize = true;
            this.labelLight.Location = new System.Drawing.Point(23, 64);
            this.labelLight.Name = "labelLight";
            this.labelLight.Size = new System.Drawing.Size(30, 13);
            this.labelLight.TabIndex = 5;
            this.labelLight.Text = "Light";
            // 
            // numericUpDownLight
            // 
            this.numericUpDownLight.Location = new System.Drawing.Point(57, 62);
            this.numericUpDownLight.Name = "numericUpDownLight";
            this.numericUpDownLight.Size = new System.Drawing.Size(64, 20);
            this.numericUpDownLight.TabIndex = 4;
            this.numericUpDownLight.ValueChanged += new System.EventHandler(this.numericUpDownLight_ValueChanged);
            // 
            // labelBW
            // 
            this.labelBW.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelBW.AutoSize = true;
            this.labelBW.Location = new System.Drawing.Point(26, 41);
            this.labelBW.Name = "labelBW";
            this.labelBW.Size = new System.Drawing.Size(28, 13);
            this.labelBW.TabIndex = 3;
            this.labelBW.Text = "BW ";
            // 
            // numericUpDownBWThreshold
            // 
            this.numericUpDownBWThreshold.Location = new System.Drawing.Point(57, 38);
            this.numericUpDownBWThreshold.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.numericUpDownBWThreshold.Name = "numericUpDownBWThreshold";
            this.numericUpDownBWThreshold.Size = new System.Drawing.Size(64, 20);
            this.numericUpDownBWThreshold.TabIndex = 2;
            this.numericUpDownBWThreshold.ValueChanged += new System.EventHandler(this.numericUpDownBWThreshold_ValueChanged);
            // 
            // labelGamma
            // 
            this.labelGamma.AutoSize = true;
            this.labelGamma.Location = new System.Drawing.Point(10, 18);
            this.labelGamma.Name = "labelGamma";
            this.labelGamma.Size = new System.Drawing.Size(43, 13);
            this.labelGamma.TabIndex = 1;
            this.labelGamma.Text = "Gamma";
            // 
            // numericUpDownGamma
            // 
            this.numericUpDownGamma.Location = new System.Drawing.Point(57, 15);
            this.numericUpDownGamma.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownGamma.Name = "numericUpDownGamma";
            this.numericUpDownGamma.Size = new System.Drawing.Size(64, 20);
            this.numericUpDownGamma.TabIndex = 0;
            this.numericUpDownGamma.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownGamma.ValueChanged += new System.EventHandler(this.numericUpDownGamma_ValueChanged);
            // 
            // CalibrateBtn
            // 
            this.CalibrateBtn.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.CalibrateBtn.Location = new System.Drawing.Point(427, 846);
            this.CalibrateBtn.Name = "CalibrateBtn";
            this.CalibrateBtn.Size = new System.Drawing.Size(80, 39);
            this.CalibrateBtn.TabIndex = 12;
            this.CalibrateBtn.Text = "Calibrate";
            this.CalibrateBtn.UseVisualStyleBackColor = true;
            this.CalibrateBtn.Click += new System.EventHandler(this.CalibrateBtn_Click);
            // 
            // MainWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(778, 921);
            this.Controls.Add(this.CalibrateBtn);
            this.Controls.Add(this.groupBoxSensitivity);
            this.Controls.Add(this.groupBoxDPI);
            this.Controls.Add(this.groupBoxColorDepth);
            this.Controls.Add(this.PreviousImageBtn);
            this.Controls.Add(this.loadBtn);
            this.Controls.Add(this.rejectBtn);
            this.Controls.Add(this.paperLbl);
            this.Controls.Add(this.nextImageBtn);
            this.Controls.Add(this.partScanBtn);
            this.Controls.Add(this.StartScnBtn);
            this.Controls.Add(this.panel1);
            this.Name = "MainWindow";
            this.Text = "ScanPrint Scanner Demo";
            this.Load += new System.EventHandler(this.MainWindow_Load);
            ((System.ComponentModel.ISupportInitialize)(this.scannedImageBox)).EndInit();
            this.panel1.ResumeLayout(false);
            this.groupBoxColorDepth.ResumeLayout(false);
            this.groupBoxColorDepth.PerformLayout();
            this.groupBoxDPI.ResumeLayout(false);
            this.groupBoxDPI.PerformLayout();
            this.groupBoxSensitivity.ResumeLayout(false);
            this.groupBoxSensitivity.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownLight)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownBWThreshold)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownGamma)).EndInit();
            this.ResumeLayout(false);

        }

    #endregion

        private Button StartScnBtn;
        private PictureBox scannedImageBox;
        private Button partScanBtn;
        private Button nextImageBtn;
        private Label paperLbl;
        private System.Windows.Forms.Timer paperStatusTm;
        private Button rejectBtn;

        private Button loadBtn;

        private Panel panel1;
        private Button PreviousImageBtn;
        private GroupBox groupBoxColorDepth;
        private RadioButton radioButtonFullColour;
        private RadioButton radioButtonGrayScale;
        private RadioButton radioButtonBW;
        private GroupBox groupBoxDPI;
        private RadioButton radioButton300DPI;
        private RadioButton radioButton200DPI;
        private GroupBox groupBoxSensitivity;
        private Label labelGamma;
        private NumericUpDown numericUpDownGamma;
        private Label labelLight;
        private NumericUpDown numericUpDownLight;
        private Label labelBW;
        private NumericUpDown numericUpDownBWThreshold;
        private Button CalibrateBtn;
       
    }
}
