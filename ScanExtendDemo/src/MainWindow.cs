/*
 * A Windows Forms front end for a scanner SDK that configures the device, takes scanned images
 * through SDK callbacks, and keeps the latest ones for browsing. InitScanner registers either the
 * processed-image callback or the raw-image callback, along with the error callback. The Ready
 * Scan button then sends colour depth, DPI and sensitivity settings between a stop-scan call and a
 * start-scan call. Image callbacks rotate or copy each bitmap, then use Invoke to pass a copy to
 * ReceiveImage on the UI thread, which caches up to 20 images and shows a scaled copy. Handlers
 * only write the shared m_statusMsg, m_errorMsg and m_Scanner_Needs_Reset fields, and the
 * paper-status timer shows the messages on every tick.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using CyberScExtend;
using ScanDemo;

namespace ScanExtendDemo
{
    public partial class MainWindow : Form
    {
        // Scan images returned from the Sdk

        CyberSc.ScanDataCallback m_fullRawImageCallback;
        /// <summary>
        /// The four delegates are built once in the constructor, so InitScanner and the part-scan
        /// setup always pass the same instances, and the form keeps them referenced.
        /// </summary>
        CyberSc.ScanPartDataCallback m_partRawImageCallback;
        CyberSc.ErrorReportCallback m_errorReportCallback;
        CyberSc.ProcessedScanCallback m_processedImageCallback;
        /// <summary>
        /// Capacity of the image cache; when it is reached, ReceiveImage drops the oldest bitmap
        /// before adding a new one.
        /// </summary>
        private const int MAXIMAGES = 20;
        List<Bitmap> m_images = new List<Bitmap>(MAXIMAGES);
        /// <summary>
        /// Index into m_images of the image on screen; -1 until the first image arrives, and each
        /// new image moves it to the newest entry.
        /// </summary>
        int m_currentImageIndex = -1;
        CpuEater m_cpuEater = new CpuEater();
        bool m_Scanner_Needs_Reset = true;        // Flag to indicate scanner config is changed and scanner has not been reset
        /// <summary>
        /// m_errorMsg and m_statusMsg are shared by button handlers and SDK callbacks, and only the
        /// timer tick shows them, appended after the paper state.
        /// </summary>
        string m_errorMsg = "";
        string m_statusMsg = "  ==>  Scanner not Configured";
        /// <summary>
        /// A 256-entry grey ramp built in MainWindow_Load and assigned to 8bpp scans before they
        /// are copied.
        /// </summary>
        ColorPalette m_greyPalette;


        // Currently scanner setup with all this defaults so I don't have to update the calibration dll
        PixelFormat m_pixelFormat = PixelFormat.Format24bppRgb;
        /// <summary>
        /// Gamma, light and threshold mirror the numeric controls; SetGamma, SetLight and
        /// SetBWThreshold copy the control values into them.
        /// </summary>
        int m_gammaValue;
        int m_lightValue;
        int m_bwThresholdValue;
        /// <summary>
        /// Border values start at -3, which matches the designer value of both border controls.
        /// InitScanner sends them only when processing is on and defaults are off.
        /// </summary>
        int m_HorizontalBorder = -3;
        int m_VerticalBorder = -3;
        bool m_fillEdges = false ;
        /// <summary>
        /// Binds each handler to its SDK delegate type after the controls exist; nothing is sent to
        /// the scanner here.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            m_fullRawImageCallback = new CyberSc.ScanDataCallback(
                this.ScanDataHandler);
            m_partRawImageCallback = new CyberSc.ScanPartDataCallback(
                this.ScanPartDataHandler);
            m_errorReportCallback = new CyberSc.ErrorReportCallback(
                this.ErrorMessageHandler);
            m_processedImageCallback = new CyberSc.ProcessedScanCallback(
                this.ProcessedScanHandler);
        }


        /// <summary>
        /// Sets up initial UI state and the grey palette, then starts polling. Each value
        /// assignment that differs from the designer value raises its ValueChanged handler, so
        /// SetGamma, SetLight and SetBWThreshold run here, before InitScanner. Because
        /// m_pixelFormat is still 24bpp at that point, the threshold handler only sets the B/W-mode
        /// message.
        /// </summary>
        private void MainWindow_Load(object sender, EventArgs e)
        {
            // The palette comes from a throwaway 8bpp bitmap because ColorPalette has no public
            // constructor; its 256 entries are then overwritten with a ramp from black (0,0,0) to
            // white (255,255,255).
            m_greyPalette = new Bitmap(1, 1, System.Drawing.Imaging.PixelFormat.Format8bppIndexed).Palette;
            for (int i = 0; i < 256; i++)
            {
                m_greyPalette.Entries[i] = Color.FromArgb(i, i, i);
            }
            partScanBtn.Enabled = false;
            radioButtonFullColour.Checked = true;
            radioButton200DPI.Checked = true;
            m_gammaValue = 8;
            numericUpDownGamma.Value = m_gammaValue;
            m_lightValue = 67;
            numericUpDownLight.Value = m_lightValue;
            m_bwThresholdValue = 173;
            numericUpDownBWThreshold.Value = m_bwThresholdValue;
            ProcessImagecheckBox1.Checked = true;
            ProcessDefaultsCheckBox.Checked = true;
            ProcessDefaultsCheckBox.Enabled = true;
            numericUpDownHBorder.Enabled = false;
            numericUpDownHBorder.Value = -3;
            numericUpDownVBorder.Enabled = false;
            numericUpDownVBorder.Value = -3;
            FillEdgesCheckBox.Checked = m_fillEdges;
            FillEdgesCheckBox.Enabled = false;
            // The timer is enabled last, so the first tick sees the settings above.
            paperStatusTm.Enabled = true;
        }
        /// <summary>
        /// Make sure we Dispose of any un disposed images in the cache.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only cached bitmaps are disposed here; the scaled copy shown in the picture box is
            // not in m_images.
            foreach (var img in m_images)
                img.Dispose();
            m_images.Clear();
            m_images = null;
        }

        /// <summary>
        /// Calls the initialise function in the scanner dll
        /// Sets up the callback functions and the number of part scans
        /// </summary>
        /// <returns></returns>
        private bool InitScanner()
        {
            // Picks one of two init paths from the processing checkbox, sets part scans to none,
            // and decodes the version bytes from the init result. It returns true only when that
            // result is non-zero.
            Console.WriteLine("==> [Scanner Demo]: Initialising Scanner");
            int initStatus = 0;
            if (ProcessImagecheckBox1.Checked)
            {
                CyberSc.SResetCallbacks();
                bool removeWhiteSpecks = false;
                bool searchForBarcodes = true;
                bool autoCropScans = true;
                bool autoDeSkew = true;
                bool preserve1bppFormat = false;
                // With defaults on, no border values are passed (both null) and the fixed literals
                // are used; otherwise the values from the H and V border controls go through.
                // Fill-edges is taken from m_fillEdges in both branches.
                if (ProcessDefaultsCheckBox.Checked)
                {
                    CyberSc.SetImageProcessingSettings(
                        removeWhiteSpecks,
                        m_fillEdges,
                        searchForBarcodes,
                        true, // autoDeSkew
                        true, // autoCropScans
                        false,  // preserve1bppFormat
                        20, // cropEdgeTolerance
                        3,  // cropNoiseFilterSize
                        1.00f, // defaultHorizMarginsPercent
                        null, // H_Border,
                        null,  // V_Border
                        50  // maxFillBlackEdgeWidth
                        );
                }
                else
                {
                    CyberSc.SetImageProcessingSettings(
                        removeWhiteSpecks,
                        m_fillEdges,
                        searchForBarcodes,
                        autoDeSkew,
                        autoCropScans,
                        preserve1bppFormat,
                        20,
                        3,
                        1.00f,
                        m_HorizontalBorder,
                        m_VerticalBorder,
                        50
                        );
                }
                // Processing path: the SDK delivers finished bitmaps and barcodes to
                // ProcessedScanHandler instead of raw data to ScanDataHandler.
                initStatus = CyberSc.SInitWithPreProcessing(m_processedImageCallback, m_errorReportCallback);
            }
            else
            {
                CyberSc.SResetCallbacks();
                initStatus = CyberSc.SInit(m_fullRawImageCallback, m_errorReportCallback);
            }
            // --------------
            // Setup part scans
            // --------------
            int[] partScanHeights = new int[0];
            // An empty height array with a null callback sets up zero part pages, so each init
            // turns off any part scanning enabled by partScanBtn_Click.
            int numPartPages = partScanHeights.Length;
            CyberSc.SSetupPartScan(partScanHeights, numPartPages, null);

            // initStatus packs one version per byte: for example, 0x030201 gives firmware 1,
            // driver 2 and DLL 3.
            byte firmVersion = (byte)(initStatus & 0xFF);
            byte drvVersion = (byte)((initStatus >> 8) & 0xFF);
            byte dllVersion = (byte)((initStatus >> 16) & 0xFF);


            // A zero result means init failed; callbacks are cleared and the reset flag stays set,
            // so the next Ready Scan tries init again.
            if (initStatus == 0)
            {
                m_errorMsg = "  ==>  Unable to init scanner";
                MessageBox.Show(m_errorMsg);
                CyberSc.SResetCallbacks();
                m_Scanner_Needs_Reset = true;
            }
            else
            {
                m_Scanner_Needs_Reset = false;          // Scanner is now configured and reset with no errors
                m_statusMsg = "  ==>  Scanner Initialized:  " + "DLL Internal version: " + dllVersion.ToString();
            }
            Console.WriteLine(string.Format("==> [Scanner Demo]: Init returned: hardware ver {0}", firmVersion));
            Console.WriteLine(string.Format("==> [Scanner Demo]: Init returned: driver ver {0}", drvVersion));
            Console.WriteLine(string.Format("==> [Scanner Demo]: Init returned: Dll Internal ver {0}", dllVersion));
            return !m_Scanner_Needs_Reset;
        }

        /// <summary>
        /// Pressing the button resets the Sdk
        /// All configuation is then reapplied.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StartScnBtn_Click(object sender, EventArgs e)
        {
            // Init runs only when the flag is set, and the method returns early if init fails.
            // Once the scanner is configured, repeated presses only resend the settings.
            if (m_Scanner_Needs_Reset == true)
                if (InitScanner() == false) return;
            try
            {
                // The settings are sent between CV_CAL_STOPSCAN and CV_CAL_STARTSCAN/CV_CAL_FORCESCAN.
                // Keep new settings inside that bracket.
                CyberSc.SCalibrate((int)ConfigSettings.CV_CAL_STOPSCAN, UIntPtr.Zero);
                // SetColorDepth has to run before SetBWThreshold, because the threshold is sent
                // only if SetColorDepth has just set m_pixelFormat to 1bpp.
                SetColorDepth();
                SetDPI();
                SetBWThreshold();
                SetLight();
                SetGamma();
                // FORCESCAN follows STARTSCAN; the timer also resends it while no paper is
                // present.
                CyberSc.SCalibrate((int)ConfigSettings.CV_CAL_STARTSCAN, UIntPtr.Zero);
                CyberSc.SCalibrate((int)ConfigSettings.CV_CAL_FORCESCAN, UIntPtr.Zero);
                m_statusMsg = "  ==>  Scanner Ready";
                partScanBtn.Enabled = true;     // Allow user to switch on part scans.
            }
            catch (Exception ex)
            {
                // Any exception from the SDK calls leaves the reset flag set, so the next press
                // runs the full init again.
                m_statusMsg = "  ==>  Config Problem ";
                m_errorMsg = "  ==>  " + ex.Message;
                m_Scanner_Needs_Reset = true;
            }
        }

        /// <summary>
        /// SetGamma, SetLight and SetBWThreshold all clear m_errorMsg on success. When called from
        /// StartScnBtn_Click, SetGamma runs last, so its clear wins.
        /// </summary>
        private void SetGamma()
        {
            m_gammaValue = Decimal.ToInt32(numericUpDownGamma.Value);
            CyberSc.SCalibrate((int)ConfigSettings.CV_CAL_SET_GAMMA, (UIntPtr)m_gammaValue);
            m_errorMsg = "";
        }

        private void SetLight()
        {
            m_lightValue = Decimal.ToInt32(numericUpDownLight.Value);
            CyberSc.SCalibrate((int)ConfigSettings.CV_CAL_SET_LIGHT, (UIntPtr)m_lightValue);
            m_errorMsg = "";
        }

        /// <summary>
        /// The threshold is sent only in 1bpp mode; in other modes nothing goes to the scanner, and
        /// the stored value stays as it was.
        /// </summary>
        private void SetBWThreshold()
        {
            if (m_pixelFormat.Equals(PixelFormat.Format1bppIndexed))
            {
                m_bwThresholdValue = Decimal.ToInt32(numericUpDownBWThreshold.Value);
                CyberSc.SCalibrate((int)ConfigSettings.CV_CAL_SET_BW, (UIntPtr)m_bwThresholdValue);
                m_errorMsg = "";
            }
            else
            {
                m_errorMsg = "  ==>  B/W Threshold only applies in B/W mode";
            }
        }
        /// <summary>
        /// If neither radio button is checked, no device code is sent and the scanner keeps its
        /// previous setting.
        /// </summary>
        private void SetDPI()
        {
            if (radioButton200DPI.Checked == true)
            {
                CyberSc.SCalibrate((int)ConfigSettings.CV_CAL_SET_DEV, (UIntPtr)(int)DeviceCode.EDEV200A4_1728);
            }
            else if (radioButton300DPI.Checked == true)
            {
                CyberSc.SCalibrate((int)ConfigSettings.CV_CAL_SET_DEV, (UIntPtr)(int)DeviceCode.EDEV300A4_2592);
            }
        }
        /// <summary>
        /// Sends the mode to the scanner and records m_pixelFormat. The image callbacks use
        /// m_pixelFormat to decide whether to apply the grey palette.
        /// </summary>
        private void SetColorDepth()
        {
            if (radioButtonBW.Checked == true)
            {
                CyberSc.SCalibrate((int)ConfigSettings.CV_CAL_SET_RESO, (UIntPtr)(int)Resolutions.EACRmFULL2);
                m_pixelFormat = PixelFormat.Format1bppIndexed;
            }
            else if (radioButtonGrayScale.Checked == true)
            {
                // Grey and colour both send EACRmFULL256 first and then the mode code through
                // CV_CAL_SET_RESO. Keep that order.
                CyberSc.SCalibrate((int)ConfigSettings.CV_CAL_SET_RESO, (UIntPtr)(int)Resolutions.EACRmFULL256);
                CyberSc.SCalibrate((int)ConfigSettings.CV_CAL_SET_RESO, (UIntPtr)128);
                m_pixelFormat = PixelFormat.Format8bppIndexed;
            }
            else if (radioButtonFullColour.Checked == true)
            {
                CyberSc.SCalibrate((int)ConfigSettings.CV_CAL_SET_RESO, (UIntPtr)(int)Resolutions.EACRmFULL256);
                CyberSc.SCalibrate((int)ConfigSettings.CV_CAL_SET_RESO, (UIntPtr)96);
                m_pixelFormat = PixelFormat.Format24bppRgb;
            }
        }
        /// <summary>
        /// Images are added to the internal list. The list
        /// is limited in size. 
        /// To save memory Bitmaps are disposed off as soon as they exit the cache
        /// </summary>
        /// <param name="image"></param>
        private void ReceiveImage(Bitmap image)
        {
            // Takes ownership of image. It is cached, possibly evicting the oldest entry, and a
            // separate scaled copy is displayed, so disposing the display copy never touches the
            // cache.
            Console.WriteLine(string.Format("==> [Scanner Demo]: Received Image of size {0}x{1}", image.Width, image.Height));
            if (ProcessImagecheckBox1.Checked)
            {
                if (ProcessDefaultsCheckBox.Checked == false)
                {
                    Console.WriteLine(string.Format("==> [Scanner Demo]: Crop H border = {0}, Crop V border = {1}", m_HorizontalBorder, m_VerticalBorder));
                }
                else
                {
                    Console.WriteLine(string.Format("==> [Scanner Demo]: Using default image processing settings"));
                }
            }
            else Console.WriteLine(string.Format("==> [Scanner Demo]: Raw image from scanner"));
            // Once full, the cache works first in, first out: with 20 images, index 0 is disposed
            // and removed, so the new image lands at index 19.
            if (m_images.Count < MAXIMAGES)
            {
                m_images.Add(image);
                m_currentImageIndex = m_images.Count - 1;
            }
            else
            {
                m_images[0].Dispose();
                m_images.RemoveAt(0);
                m_images.Add(image);
                m_currentImageIndex = m_images.Count - 1;
            }
            if (scannedImageBox.Image != null)
            {
                scannedImageBox.Image.Dispose();    // attempt to save memory
            }
            // The scaled width follows from the box height: a 1728x2400 image in a 758-pixel-high
            // box gives a ratio of 0.72 and a width of 545.
            float imageAspectRatio = image.Width / (float)image.Height;
            // We know we won't go vertical so resize by height
            Bitmap scaled = new Bitmap(image, (int)(scannedImageBox.Size.Height * imageAspectRatio),
                scannedImageBox.Size.Height);
            scannedImageBox.Image = scaled;
            // A newly received image is always the newest, so Next ends up disabled and Previous
            // is enabled whenever there are at least two images.
            nextImageBtn.Enabled = m_currentImageIndex < m_images.Count - 1;
            PreviousImageBtn.Enabled = m_currentImageIndex > 0;
        }

        /// <summary>
        /// Moves one step toward newer images and replaces the shown copy with a freshly scaled
        /// one. It does nothing when already at the newest image.
        /// </summary>
        private void nextImageBtn_Click(object sender, EventArgs e)
        {
            if (m_currentImageIndex < m_images.Count - 1)
            {
                m_currentImageIndex++;
                var image = m_images[m_currentImageIndex];
                if (scannedImageBox.Image != null)
                {
                    scannedImageBox.Image.Dispose();    // attempt to save memory
                }
                float imageAspectRatio = image.Width / (float)image.Height;
                // We know we won't go vertical so resize by height
                Bitmap scaled = new Bitmap(image, (int)(scannedImageBox.Size.Height * imageAspectRatio),
                    scannedImageBox.Size.Height);
                scannedImageBox.Image = scaled;

                nextImageBtn.Enabled = m_currentImageIndex < m_images.Count - 1;
                PreviousImageBtn.Enabled = m_currentImageIndex > 0;
            }
        }

        /// <summary>
        /// Moves one step toward older images, with the same display and button updates as
        /// nextImageBtn_Click.
        /// </summary>
        private void PreviousImageBtn_Click(object sender, EventArgs e)
        {
            if (m_currentImageIndex >= 0)
            {
                m_currentImageIndex--;
                var image = m_images[m_currentImageIndex];
                if (scannedImageBox.Image != null)
                {
                    scannedImageBox.Image.Dispose();    // attempt to save memory
                }
                float imageAspectRatio = image.Width / (float)image.Height;
                // Always resize by height, we know we won't go vertical
                Bitmap scaled = new Bitmap(image, (int)(scannedImageBox.Size.Height * imageAspectRatio),
                    scannedImageBox.Size.Height);
                scannedImageBox.Image = scaled;
                nextImageBtn.Enabled = m_currentImageIndex < m_images.Count - 1;
                PreviousImageBtn.Enabled = m_currentImageIndex > 0;
            }
        }

        private void partScanBtn_Click(object sender, EventArgs e)
        {
            // Three part pages of height 100 each; the count passed to the SDK is the array
            // length, 3.
            int[] partScanHeights = { 100, 100, 100 };
            int numPartPages = partScanHeights.Length;

            CyberSc.SSetupPartScan(partScanHeights, numPartPages, m_partRawImageCallback);
            // --------------
            // Dont have to tell the Dll we are finished with the part scans. _32Sdk works this out when it gets 
            // notes/barcode in the last part scan. (After 'numPartScans' in the loop back in program).
            // --------------
            m_statusMsg = " ==> Part scans enabled ==> Disable via the 'Ready For Scan' Button ";
            // Setting the flag means the next Ready Scan press reruns InitScanner, which sets up
            // zero part pages again.
            m_Scanner_Needs_Reset = true;    // Force a reset to that yuou cant do any '8' scans until you re initialise scanner and turn off part scan via the button.
        }

        private void rejectBtn_Click(object sender, EventArgs e)
        {
            CyberSc.SRejectPaper();
        }

        /// <summary>
        /// Each click toggles the CpuEater between running and stopped.
        /// </summary>
        private void loadBtn_Click(object sender, EventArgs e)
        {
            if (m_cpuEater.IsRunning)
            {
                m_cpuEater.Stop();
            }
            else
            {
                m_cpuEater.Run();
            }
        }

        /// <summary>
        /// Runs on the UI thread at the timer's default interval and polls the paper sensor; this
        /// is the only place the status and error strings are shown.
        /// </summary>
        private void paperStatusTm_Tick(object sender, EventArgs e)
        {
            int paperPresent = CyberSc.SCalibrate((int)ConfigSettings.CV_CAL_PAPER, UIntPtr.Zero);
            // A non-zero CV_CAL_PAPER result is shown as paper present.
            if (paperPresent != 0)
                paperLbl.Text = "Paper Detected " + m_statusMsg + m_errorMsg;
            else
            {
                paperLbl.Text = "No Paper " + m_statusMsg + m_errorMsg;
                // While no paper is detected, CV_CAL_FORCESCAN is re-sent on every tick.
                CyberSc.SCalibrate((int)ConfigSettings.CV_CAL_FORCESCAN, UIntPtr.Zero);
            }
        }

        /// <summary>
        /// All three colour radio buttons call SetColorDepth, so changing the selection sends the
        /// mode straight away, outside the stop/start bracket used by StartScnBtn_Click.
        /// </summary>
        private void radioButtonGrayScale_CheckedChanged(object sender, EventArgs e)
        {
            SetColorDepth();
        }

        private void radioButtonBW_CheckedChanged(object sender, EventArgs e)
        {
            SetColorDepth();
        }

        private void radioButtonFullColour_CheckedChanged(object sender, EventArgs e)
        {
            SetColorDepth();
        }

        /// <summary>
        /// Both DPI radio buttons resend the device code straight away through SetDPI.
        /// </summary>
        private void radioButton200DPI_CheckedChanged(object sender, EventArgs e)
        {
            SetDPI();
        }

        private void radioButton300DPI_CheckedChanged(object sender, EventArgs e)
        {
            SetDPI();
        }

        /// <summary>
        /// Each numeric control pushes its new value to the scanner straight away; the threshold
        /// still only goes out in 1bpp mode.
        /// </summary>
        private void numericUpDownGamma_ValueChanged(object sender, EventArgs e)
        {
            SetGamma();
        }

        private void numericUpDownLight_ValueChanged(object sender, EventArgs e)
        {
            SetLight();
        }

        private void numericUpDownBWThreshold_ValueChanged(object sender, EventArgs e)
        {
            SetBWThreshold();
        }

        /// <summary>
        /// Turning processing on or off changes which image callback InitScanner registers. So this
        /// handler stops the scan, sets the reset flag and calls StartScnBtn_Click, which reruns
        /// init and resends all settings.
        /// </summary>
        private void ProcessImagecheckBox1_CheckedChanged(object sender, EventArgs e)
        {
            if (ProcessImagecheckBox1.Checked)
            {
                ProcessDefaultsCheckBox.Enabled = true;
                numericUpDownHBorder.Enabled = true;
                numericUpDownVBorder.Enabled = true;
                FillEdgesCheckBox.Enabled = true;

            }
            else
            {
                ProcessDefaultsCheckBox.Enabled = false;
                numericUpDownHBorder.Enabled = false;
                numericUpDownVBorder.Enabled = false;
                FillEdgesCheckBox.Enabled = false;
            }
            m_Scanner_Needs_Reset = true;
            CyberSc.SCalibrate((int)ConfigSettings.CV_CAL_STOPSCAN, UIntPtr.Zero);
            StartScnBtn_Click(sender, e);
        }

        /// <summary>
        /// This handler only changes which controls are enabled and sets the reset flag. The new
        /// settings reach the SDK at the next InitScanner, which runs when Ready Scan is pressed.
        /// </summary>
        private void ProcessDefaultsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (ProcessDefaultsCheckBox.Checked)
            {
                numericUpDownHBorder.Enabled = false;
                numericUpDownVBorder.Enabled = false;
                FillEdgesCheckBox.Enabled = false;

            }
            else
            {
                numericUpDownHBorder.Enabled = true;
                numericUpDownVBorder.Enabled = true;
                FillEdgesCheckBox.Enabled = true;
            }
            m_Scanner_Needs_Reset = true;
            m_statusMsg = " ==> Click the 'Ready Scan' Button ";
            m_errorMsg = " ==> Scanner needs reinitialising";

        }

        /// <summary>
        /// m_fillEdges is read only in InitScanner, so the change takes effect only after
        /// reinitialising.
        /// </summary>
        private void FillEdgesCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            m_fillEdges = FillEdgesCheckBox.Checked;
            m_Scanner_Needs_Reset = true;
            m_statusMsg = " ==> Click the 'Ready Scan' Button ";
            m_errorMsg = " ==> Scanner needs reinitialising";

        }

        private void numericUpDownHBorder_ValueChanged(object sender, EventArgs e)
        {
            // The cast to int truncates the decimal, and the designer range gives values from -100
            // to 100.
            m_HorizontalBorder = (int)numericUpDownHBorder.Value;
            m_Scanner_Needs_Reset = true;
            m_statusMsg = " ==> Click the 'Ready Scan' Button ";
            m_errorMsg = " ==> Scanner needs reinitialising";
        }

        private void numericUpDownVBorder_ValueChanged(object sender, EventArgs e)
        {
            m_VerticalBorder = (int)numericUpDownVBorder.Value;
            m_Scanner_Needs_Reset = true;
            m_statusMsg = " ==> Click the 'Ready Scan' Button ";
            m_errorMsg = " ==> Scanner needs reinitialising";
        }

        /// <summary>
        /// Stops the scan, asks for a blank A4 sheet, then recalibrates; a result greater than zero
        /// counts as success. CV_CAL_STARTSCAN is sent afterwards whether the user clicks OK or
        /// Cancel.
        /// </summary>
        private void CalibrateBtn_Click(object sender, EventArgs e)
        {
            string calibMessage = "";
            try
            {
                CyberSc.SCalibrate((int)ConfigSettings.CV_CAL_STOPSCAN, UIntPtr.Zero);
                // Cancel skips the test, but CV_CAL_STARTSCAN is still sent after it.
                if (MessageBox.Show("Insert Blank A4 sheet of paper and then click OK",
                    "ReCalibration", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
                {
                    if (CyberSc.SCalibrate((int)ConfigSettings.CV_CAL_RECALIBRATE, UIntPtr.Zero) > 0)
                    {
                        m_statusMsg = " ==> Scanner Calibrated OK";
                        m_errorMsg = "";
                    }
                    else
                    {
                        m_statusMsg = " ==> Problem ReCalibrating scanner";
                        m_errorMsg = " ==> Please try again";
                    }
                }
                CyberSc.SCalibrate((int)ConfigSettings.CV_CAL_STARTSCAN, UIntPtr.Zero);
            }
            catch (Exception ex)
            {
                m_statusMsg = " ==> Error Calibrating scanner";
                m_errorMsg = " ==> " + ex.Message;
                calibMessage = m_statusMsg + " " + m_errorMsg;
                // On an exception, the message is shown in a dialog right away as well as in the
                // status line, and then scanning is restarted.
                MessageBox.Show(calibMessage, "ReCalibration Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Reset the scanner
                CyberSc.SCalibrate((int)ConfigSettings.CV_CAL_STARTSCAN, UIntPtr.Zero);
            }


        }

        /// <summary>
        /// Raw-mode callback. The copy made inside Invoke is what gets cached; Invoke waits until
        /// ReceiveImage returns, so disposing the decoded bitmap afterwards leaves the cached copy
        /// intact.
        /// </summary>
        void ScanDataHandler(ref CyberImg img)
        {

            // The scan is copied out of the scanner's buffer: a 24bpp bitmap built on that
            // buffer in place reads it wrongly under Mono's GDI+.
            var image = CyberSc.CyberImgToBitmap(ref img);
            // The palette is set before the copy so that 8bpp index values are read as grey
            // levels.
            if (m_pixelFormat == PixelFormat.Format8bppIndexed)
            {
                image.Palette = m_greyPalette;
            }
            // images are rotated 180° (upside down) from the physical scan direction.
            image.RotateFlip(RotateFlipType.Rotate180FlipX);
            // Invoke blocks this callback thread until the UI thread has finished ReceiveImage, so
            // the handler does not return to the SDK until the image is shown.
            this.Invoke(new Action(() =>
            {
                ReceiveImage(new Bitmap(image));
            }));
            image.Dispose();
        }

        /// <summary>
        /// Processed-mode callback. The barcode text goes into m_statusMsg before the UI update,
        /// and the SDK's bitmap is disposed only after the UI thread has made its own copy.
        /// </summary>
        void ProcessedScanHandler(Bitmap processedBitmap, ref CyberImg img, string barcode)
        {
            m_statusMsg = " ==>  Barcode Read: " + barcode;
            this.Invoke(new Action(() =>
            {
                ReceiveImage(new Bitmap(processedBitmap));
            }));
            processedBitmap.Dispose();
        }

        /// <summary>
        /// Part-scan callback that handles each part image the same way as ScanDataHandler, then
        /// returns true for every part.
        /// </summary>
        bool ScanPartDataHandler(ref CyberImg img)
        {
            var image = CyberSc.CyberImgToBitmap(ref img);
            if (m_pixelFormat == PixelFormat.Format8bppIndexed)
            {
                image.Palette = m_greyPalette;
            }
            // images are rotated 180° (upside down) from the physical scan direction.
            image.RotateFlip(RotateFlipType.Rotate180FlipX);
            this.Invoke(new Action(() =>
            {
                ReceiveImage(new Bitmap(image));
            }));
            image.Dispose();
            return true;
        }
        /// <summary>
        /// May run outside the UI thread, so it writes only the shared message fields and the reset
        /// flag, which the timer shows later. Barcode reads, user aborts and checksum errors leave
        /// the reset flag unchanged; every other case, including unknown codes, forces a re-init.
        /// </summary>
        void ErrorMessageHandler(uint dwError, UIntPtr dwType)
        {

            switch ((cvErrors)dwError)
            {
                case cvErrors.CV_BARCODE:
                    {
                        // For barcode and debug events, dwType carries a value that
                        // GetCallbackString turns into the text shown.
                        string barcode = CyberSc.GetCallbackString(dwType);
                        m_statusMsg = " ";
                        m_errorMsg = "  ==>  Barcode Read: " + barcode;
                    }
                    break;

                case cvErrors.CV_DEBUG:
                    {
                        // Only useful during debugging
                        string debug = CyberSc.GetCallbackString(dwType);
                        m_statusMsg = " ==> Error ";
                        m_errorMsg = "  ==>  Debug: " + debug;
                        m_Scanner_Needs_Reset = true;
                    }
                    break;

                case cvErrors.CV_SCANNER_NOT_CONNECTED:
                    m_statusMsg = " ==> Error ";
                    m_errorMsg = "  ==>  Scanner Not Connected";
                    m_Scanner_Needs_Reset = true;
                    break;
                case cvErrors.CV_SCANNER_ERROR_CALIB:
                    m_statusMsg = " ==> Error ";
                    m_errorMsg = "  ==>  Scanner Calibration Error";
                    m_Scanner_Needs_Reset = true;
                    break;
                case cvErrors.CV_SCAN_ABORTED:
                    m_statusMsg = " ==> Scan Aborted ";
                    m_errorMsg = "  ==>  User Abort";
                    break;
                case cvErrors.CV_BARCODE_CHECKSUM_BAD:
                    m_statusMsg = " ==> Error ";
                    m_errorMsg = "  ==> Barcode Checksum Error";
                    break;

                default:
                    m_statusMsg = " ==> Error ";
                    m_errorMsg = "  ==>  Scanner Unknown Error";
                    m_Scanner_Needs_Reset = true;
                    break;

            }
        }
    }
}
