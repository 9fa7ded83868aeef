namespace ScanExtendDemo
{
    partial class MainWindow
    {

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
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
        /// the contents of this method with the code editor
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
            this.ProcessImagecheckBox1 = new System.Windows.Forms.CheckBox();
            this.ProcessDefaultsCheckBox = new System.Windows.Forms.CheckBox();
            this.FillEdgesCheckBox = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.VBorderLabel = new System.Windows.Forms.Label();
            this.numericUpDownVBorder = new System.Windows.Forms.NumericUpDown();
            this.HBorderLabel = new System.Windows.Forms.Label();
            this.numericUpDownHBorder = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.scannedImageBox)).BeginInit();
            this.panel1.SuspendLayout();
            this.groupBoxColorDepth.SuspendLayout();
            this.groupBoxDPI.SuspendLayout();
            this.groupBoxSensitivity.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownLight)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownBWThreshold)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownGamma)).BeginInit();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownVBorder)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownHBorder)).BeginInit();
            this.SuspendLayout();
            // 
            // StartScnBtn
            // 
            this.StartScnBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.StartScnBtn.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.StartScnBtn.Location = new System.Drawing.Point(634, 869);
            this.StartScnBtn.Name = "StartScnBtn";
            this.StartScnBtn.Size = new System.Drawing.Size(66, 36);
            this.StartScnBtn.TabIndex = 0;
            this.StartScnBtn.Text = "Ready Scan";
            this.StartScnBtn.UseVisualStyleBackColor = true;
            this.StartScnBtn.Click += new System.EventHandler(this.StartScnBtn_Click);
            // 
            // scannedImageBox
            // 
            this.scannedImageBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.scannedImageBox.BackColor = System.Drawing.SystemColors.ControlDark;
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
            this.partScanBtn.Location = new System.Drawing.Point(634, 827);
            this.partScanBtn.Name = "partScanBtn";
            this.partScanBtn.Size = new System.Drawing.Size(66, 36);
            this.partScanBtn.TabIndex = 2;
            this.partScanBtn.Text = "Ready Part Scan";
            this.partScanBtn.UseVisualStyleBackColor = true;
            this.partScanBtn.Click += new System.EventHandler(this.partScanBtn_Click);
            // 
            // nextImageBtn
            // 
            this.nextImageBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.nextImageBtn.Enabled = false;
            this.nextImageBtn.Location = new System.Drawing.Point(563, 827);
            this.nextImageBtn.Name = "nextImageBtn";
            this.nextImageBtn.Size = new System.Drawing.Size(66, 36);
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
            this.rejectBtn.Location = new System.Drawing.Point(494, 870);
            this.rejectBtn.Name = "rejectBtn";
            this.rejectBtn.Size = new System.Drawing.Size(66, 36);
            this.rejectBtn.TabIndex = 5;
            this.rejectBtn.Text = "Reject Paper";
            this.rejectBtn.UseVisualStyleBackColor = true;
            this.rejectBtn.Click += new System.EventHandler(this.rejectBtn_Click);
            // 
            // loadBtn
            // 
            this.loadBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.loadBtn.Location = new System.Drawing.Point(493, 827);
            this.loadBtn.Name = "loadBtn";
            this.loadBtn.Size = new System.Drawing.Size(66, 36);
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
            this.PreviousImageBtn.Location = new System.Drawing.Point(564, 869);
            this.PreviousImageBtn.Name = "PreviousImageBtn";
            this.PreviousImageBtn.Size = new System.Drawing.Size(66, 36);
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
            this.groupBoxColorDepth.Location = new System.Drawing.Point(4, 813);
            this.groupBoxColorDepth.Name = "groupBoxColorDepth";
            this.groupBoxColorDepth.Size = new System.Drawing.Size(110, 105);
            this.groupBoxColorDepth.TabIndex = 9;
            this.groupBoxColorDepth.TabStop = false;
            this.groupBoxColorDepth.Text = "Colour Depth";
            // 
            // radioButtonFullColour
            // 
            this.radioButtonFullColour.AutoSize = true;
            this.radioButtonFullColour.Checked = true;
            this.radioButtonFullColour.Location = new System.Drawing.Point(11, 69);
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
            this.radioButtonGrayScale.Location = new System.Drawing.Point(11, 45);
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
            this.radioButtonBW.Location = new System.Drawing.Point(11, 22);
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
            this.groupBoxDPI.Location = new System.Drawing.Point(120, 813);
            this.groupBoxDPI.Name = "groupBoxDPI";
            this.groupBoxDPI.Size = new System.Drawing.Size(74, 105);
            this.groupBoxDPI.TabIndex = 10;
            this.groupBoxDPI.TabStop = false;
            this.groupBoxDPI.Text = "DPI";
            // 
            // radioButton300DPI
            // 
            this.radioButton300DPI.AutoSize = true;
            this.radioButton300DPI.Location = new System.Drawing.Point(7, 45);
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
            this.radioButton200DPI.Location = new System.Drawing.Point(7, 22);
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
            this.groupBoxSensitivity.Location = new System.Drawing.Point(200, 813);
            this.groupBoxSensitivity.Name = "groupBoxSensitivity";
            this.groupBoxSensitivity.Size = new System.Drawing.Size(128, 105);
            this.groupBoxSensitivity.TabIndex = 11;
            this.groupBoxSensitivity.TabStop = false;
            this.groupBoxSensitivity.Text = "Sensitivity";
            // 
            // labelLight
            // 
            this.labelLight.AutoSize = true;
            this.labelLight.Location = new System.Drawing.Point(13, 68);
            this.labelLight.Name = "labelLight";
            this.labelLight.Size = new System.Drawing.Size(30, 13);
            this.labelLight.TabIndex = 5;
            this.labelLight.Text = "Light";
            // 
            // numericUpDownLight
            // 
            this.numericUpDownLight.Location = new System.Drawing.Point(55, 66);
            this.numericUpDownLight.Name = "numericUpDownLight";
            this.numericUpDownLight.Size = new System.Drawing.Size(64, 20);
            this.numericUpDownLight.TabIndex = 4;
            this.numericUpDownLight.ValueChanged += new System.EventHandler(this.numericUpDownLight_ValueChanged);
            // 
            // labelBW
            // 
            this.labelBW.AutoSize = true;
            this.labelBW.Location = new System.Drawing.Point(12, 45);
            this.labelBW.Name = "labelBW";
            this.labelBW.Size = new System.Drawing.Size(28, 13);
            this.labelBW.TabIndex = 3;
            this.labelBW.Text = "BW ";
            // 
            // numericUpDownBWThreshold
            // 
            this.numericUpDownBWThreshold.Location = new System.Drawing.Point(55, 42);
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
            this.labelGamma.Location = new System.Drawing.Point(8, 22);
            this.labelGamma.Name = "labelGamma";
            this.labelGamma.Size = new System.Drawing.Size(43, 13);
            this.labelGamma.TabIndex = 1;
            this.labelGamma.Text = "Gamma";
            // 
            // numericUpDownGamma
            // 
            this.numericUpDownGamma.Location = new System.Drawing.Point(55, 19);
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
            this.CalibrateBtn.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.CalibrateBtn.Location = new System.Drawing.Point(704, 827);
            this.CalibrateBtn.Name = "CalibrateBtn";
            this.CalibrateBtn.Size = new System.Drawing.Size(70, 79);
            this.CalibrateBtn.TabIndex = 12;
            this.CalibrateBtn.Text = "Calibrate";
            this.CalibrateBtn.UseVisualStyleBackColor = true;
            this.CalibrateBtn.Click += new System.EventHandler(this.CalibrateBtn_Click);
            // 
            // ProcessImagecheckBox1
            // 
            this.ProcessImagecheckBox1.AutoSize = true;
            this.ProcessImagecheckBox1.Checked = true;
            this.ProcessImagecheckBox1.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ProcessImagecheckBox1.Location = new System.Drawing.Point(343, 830);
            this.ProcessImagecheckBox1.Name = "ProcessImagecheckBox1";
            this.ProcessImagecheckBox1.Size = new System.Drawing.Size(40, 17);
            this.ProcessImagecheckBox1.TabIndex = 13;
            this.ProcessImagecheckBox1.Text = "On";
            this.ProcessImagecheckBox1.UseVisualStyleBackColor = true;
            this.ProcessImagecheckBox1.CheckedChanged += new System.EventHandler(this.ProcessImagecheckBox1_CheckedChanged);
            // 
            // ProcessDefaultsCheckBox
            // 
            this.ProcessDefaultsCheckBox.AutoSize = true;
            this.ProcessDefaultsCheckBox.Checked = true;
            this.ProcessDefaultsCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ProcessDefaultsCheckBox.Enabled = false;
            this.ProcessDefaultsCheckBox.Location = new System.Drawing.Point(58, 17);
            this.ProcessDefaultsCheckBox.Name = "ProcessDefaultsCheckBox";
            this.ProcessDefaultsCheckBox.Size = new System.Drawing.Size(87, 17);
            this.ProcessDefaultsCheckBox.TabIndex = 14;
            this.ProcessDefaultsCheckBox.Text = "Use Defaults";
            this.ProcessDefaultsCheckBox.UseVisualStyleBackColor = true;
            this.ProcessDefaultsCheckBox.CheckedChanged += new System.EventHandler(this.ProcessDefaultsCheckBox_CheckedChanged);
            // 
            // FillEdgesCheckBox
            // 
            this.FillEdgesCheckBox.AutoSize = true;
            this.FillEdgesCheckBox.Enabled = false;
            this.FillEdgesCheckBox.Location = new System.Drawing.Point(8, 85);
            this.FillEdgesCheckBox.Name = "FillEdgesCheckBox";
            this.FillEdgesCheckBox.Size = new System.Drawing.Size(71, 17);
            this.FillEdgesCheckBox.TabIndex = 15;
            this.FillEdgesCheckBox.Text = "Fill Edges";
            this.FillEdgesCheckBox.UseVisualStyleBackColor = true;
            this.FillEdgesCheckBox.CheckedChanged += new System.EventHandler(this.FillEdgesCheckBox_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.FillEdgesCheckBox);
            this.groupBox1.Controls.Add(this.VBorderLabel);
            this.groupBox1.Controls.Add(this.ProcessDefaultsCheckBox);
            this.groupBox1.Controls.Add(this.numericUpDownVBorder);
            this.groupBox1.Controls.Add(this.HBorderLabel);
            this.groupBox1.Controls.Add(this.numericUpDownHBorder);
            this.groupBox1.Location = new System.Drawing.Point(335, 813);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(153, 105);
            this.groupBox1.TabIndex = 16;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Image Processing";
            // 
            // VBorderLabel
            // 
            this.VBorderLabel.AutoSize = true;
            this.VBorderLabel.Location = new System.Drawing.Point(8, 63);
            this.VBorderLabel.Name = "VBorderLabel";
            this.VBorderLabel.Size = new System.Drawing.Size(48, 13);
            this.VBorderLabel.TabIndex = 9;
            this.VBorderLabel.Text = "V Border";
            // 
            // numericUpDownVBorder
            // 
            this.numericUpDownVBorder.Enabled = false;
            this.numericUpDownVBorder.Location = new System.Drawing.Point(66, 61);
            this.numericUpDownVBorder.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            -2147483648});
            this.numericUpDownVBorder.Name = "numericUpDownVBorder";
            this.numericUpDownVBorder.Size = new System.Drawing.Size(64, 20);
            this.numericUpDownVBorder.TabIndex = 8;
            this.numericUpDownVBorder.Value = new decimal(new int[] {
            3,
            0,
            0,
            -2147483648});
            this.numericUpDownVBorder.ValueChanged += new System.EventHandler(this.numericUpDownVBorder_ValueChanged);
            // 
            // HBorderLabel
            // 
            this.HBorderLabel.AutoSize = true;
            this.HBorderLabel.Location = new System.Drawing.Point(9, 40);
            this.HBorderLabel.Name = "HBorderLabel";
            this.HBorderLabel.Size = new System.Drawing.Size(49, 13);
            this.HBorderLabel.TabIndex = 7;
            this.HBorderLabel.Text = "H Border";
            // 
            // numericUpDownHBorder
            // 
            this.numericUpDownHBorder.Enabled = false;
            this.numericUpDownHBorder.Location = new System.Drawing.Point(66, 37);
            this.numericUpDownHBorder.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            -2147483648});
            this.numericUpDownHBorder.Name = "numericUpDownHBorder";
            this.numericUpDownHBorder.Size = new System.Drawing.Size(64, 20);
            this.numericUpDownHBorder.TabIndex = 6;
            this.numericUpDownHBorder.Value = new decimal(new int[] {
            3,
            0,
            0,
            -2147483648});
            this.numericUpDownHBorder.ValueChanged += new System.EventHandler(this.numericUpDownHBorder_ValueChanged);
            // 
            // MainWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(778, 921);
            this.Controls.Add(this.CalibrateBtn);
            this.Controls.Add(this.ProcessImagecheckBox1);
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
            this.Controls.Add(this.groupBox1);
            this.Name = "MainWindow";
            this.Text = "ScanPrint Extend Scanner Demo";
            this.Load += new System.EventHandler(this.MainWindow_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainWindow_FormClosing);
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
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownVBorder)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownHBorder)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.Windows.Forms.Button StartScnBtn;
        private System.Windows.Forms.PictureBox scannedImageBox;
        private System.Windows.Forms.Button partScanBtn;
        private System.Windows.Forms.Button nextImageBtn;
        private System.Windows.Forms.Label paperLbl;
        private System.Windows.Forms.Timer paperStatusTm;
        private System.Windows.Forms.Button rejectBtn;
        private System.Windows.Forms.Button loadBtn;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button PreviousImageBtn;
        private System.Windows.Forms.GroupBox groupBoxColorDepth;
        private System.Windows.Forms.RadioButton radioButtonFullColour;
        private System.Windows.Forms.RadioButton radioButtonGrayScale;
        private System.Windows.Forms.RadioButton radioButtonBW;
        private System.Windows.Forms.GroupBox groupBoxDPI;
        private System.Windows.Forms.RadioButton radioButton300DPI;
        private System.Windows.Forms.RadioButton radioButton200DPI;
        private System.Windows.Forms.GroupBox groupBoxSensitivity;
        private System.Windows.Forms.Label labelGamma;
        private System.Windows.Forms.NumericUpDown numericUpDownGamma;
        private System.Windows.Forms.Label labelLight;
        private System.Windows.Forms.NumericUpDown numericUpDownLight;
        private System.Windows.Forms.Label labelBW;
        private System.Windows.Forms.NumericUpDown numericUpDownBWThreshold;
        private System.Windows.Forms.Button CalibrateBtn;
        private System.Windows.Forms.CheckBox ProcessImagecheckBox1;
        private System.Windows.Forms.CheckBox ProcessDefaultsCheckBox;
        private System.Windows.Forms.CheckBox FillEdgesCheckBox;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label VBorderLabel;
        private System.Windows.Forms.NumericUpDown numericUpDownVBorder;
        private System.Windows.Forms.Label HBorderLabel;
        private System.Windows.Forms.NumericUpDown numericUpDownHBorder;

    }
}
