/*
 * Drives a scanner through the CyberCs wrapper. On load it initialises the device, starts a timer
 * that polls for paper, and seeds the sensitivity controls. The Ready for Scan click stops the
 * scanner, pushes colour depth, DPI, threshold, light and gamma, then restarts it and forces a
 * scan. Callbacks turn each delivered CyberImg into a Bitmap, fix its palette and orientation, and
 * pass a copy to the UI thread, where ReceiveImage keeps a rolling history browsed with the
 * next/previous buttons. Callbacks, handlers and the timer share the status and error strings and
 * the reset flag; the flag makes the next start re-run InitScanner.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CyberScExtend;

namespace ScanDemo
{
    public partial class MainWindow : Form
    {

        /// <summary>
        /// The callback delegates live in fields so they stay referenced for the form's lifetime
        /// after being handed to ScInit and ScSetupPartScan; a delegate created inline would have
        /// no such reference.
        /// </summary>
        private CyberCs.ScanDataCallback m_fullImageCallback;
        private CyberCs.ScanPartDataCallback m_partImageCallback;
        private CyberCs.ErrorReportCallback m_errorReportCallback;


        /// <summary>
        /// Cap on the image history; once reached, the oldest image is disposed and dropped for
        /// each new one.
        /// </summary>
        private const int MAXIMAGES = 20;
        private List<Bitmap> m_images = new List<Bitmap>(MAXIMAGES);
        /// <summary>
        /// -1 means no image has been received yet; otherwise it indexes m_images.
        /// </summary>
        private int m_currentImageIndex = -1;
        /// <summary>
        /// Built in MainWindow_Load and assigned to every 8bpp image before it is copied, so index
        /// i shows as grey level i.
        /// </summary>
        ColorPalette m_greyPalette;

        CpuEater m_cpuEater = new CpuEater();

        /// <summary>
        /// Set true by a failed init, a config exception, part-scan setup and most error codes;
        /// StartScnBtn_Click re-runs InitScanner while it is true.
        /// </summary>
        private bool m_Scanner_Needs_Reset = true;
        private string m_errorMsg = "";
        /// <summary>
        /// The timer tick joins m_statusMsg and m_errorMsg onto the paper label, so any assignment
        /// to either shows up on the next tick.
        /// </summary>
        private string m_statusMsg = "  ==>  Scanner not Configured";
        int m_gammaValue;
        int m_lightValue;
        int m_bwThresholdValue;
        /// <summary>
        /// Written by SetColorDepth and read by SetBWThreshold and both image callbacks; the 24bpp
        /// default matches the designer's checked full-colour radio.
        /// </summary>
        PixelFormat m_pixelFormat = PixelFormat.Format24bppRgb; 

        public MainWindow()
        {
            InitializeComponent();

            
            // Created before Load runs, because InitScanner passes m_fullImageCallback and
            // m_errorReportCallback to ScInit.
            m_fullImageCallback = new CyberCs.ScanDataCallback(ScanDataHandler);
            m_partImageCallback = new CyberCs.ScanPartDataCallback(ScanPartDataHandler);
            m_errorReportCallback = new CyberCs.ErrorReportCallback(ErrorMessageHandler);
        }

        private void MainWindow_Load(object sender, EventArgs e)
        {
            // The result is ignored here: on failure InitScanner has already shown a message box
            // and left the reset flag true.
            InitScanner();
            paperStatusTm.Enabled = true;

            // Build a grayscale color palette
            m_greyPalette = new Bitmap(1, 1, PixelFormat.Format8bppIndexed).Palette;
            // An 8bpp indexed palette has 256 entries; entry i becomes (i, i, i), so pixel value
            // 128 shows as mid grey.
            for (int i = 0; i < 256; i++)
            {
                m_greyPalette.Entries[i] = Color.FromArgb(i, i, i);
            }

            //set initial config checkboxes
            partScanBtn.Enabled = false;

            // The designer already checks both radios, so these only raise CheckedChanged if that
            // default ever changes.
            radioButtonFullColour.Checked = true;
            radioButton200DPI.Checked = true;

            // Setting Value raises ValueChanged when the value differs, so gamma (1 to 8) and
            // light (0 to 67) are sent to the scanner at once. The threshold (0 to 173) reaches
            // SetBWThreshold while m_pixelFormat is still 24bpp, so it only sets the B/W-mode
            // message.
            m_gammaValue = 8;
            numericUpDownGamma.Value = m_gammaValue;

            m_lightValue = 67;
            numericUpDownLight.Value = m_lightValue;


            m_bwThresholdValue = 173;
            numericUpDownBWThreshold.Value = m_bwThresholdValue;

        }

        /// <summary>
        /// ScInit returns a packed version word and zero on failure. Bits 0-7 hold hardware, 8-15
        /// driver, 16-23 DLL; for 0x030201 that is hardware 1, driver 2, DLL 3. An empty part-scan
        /// setup with no callback is then registered.
        /// </summary>
        private bool InitScanner()
        {

            Console.WriteLine("Initialising Scanner");

            int dwVersion = CyberCs.ScInit(m_fullImageCallback, m_errorReportCallback);

            int[] partPercents = new int[0];

            CyberCs.ScSetupPartScan(partPercents, partPercents.Length, null);

            byte hardwareVersion = (byte) (dwVersion & 0xff);
            byte driverVersion = (byte)((dwVersion >> 8) & 0xff);
            byte dllVersion = (byte)((dwVersion >> 16) & 0xff);

            if (dwVersion == 0)
            {
                m_errorMsg = "  ==>  Unable to init scanner";
                MessageBox.Show(m_errorMsg);
                m_Scanner_Needs_Reset = true;
            }
            else
            {
                m_Scanner_Needs_Reset = false;
                m_statusMsg = "  ==>  Scanner Initialized:  DLL Internal version: " + dllVersion.ToString();
            }

            Console.WriteLine(string.Format("Init returned: hardware ver {0}", hardwareVersion ));
            Console.WriteLine(string.Format("Init returned: driver ver {0}", driverVersion));
            Console.WriteLine(string.Format("Init returned: Dll Internal ver {0}", dllVersion));
            // True when ScInit returned non-zero.
            return ! m_Scanner_Needs_Reset;
        }




        /// <summary>
        /// Re-inits first if needed and gives up if that fails. Settings are pushed between a stop
        /// and a start, and a forced scan follows.
        /// </summary>
        private void StartScnBtn_Click(object sender, EventArgs e)
        {
            if (m_Scanner_Needs_Reset)
            {
                if (!InitScanner()) 
                    return;
            }

            // Any exception from the sequence sets the problem message and the reset flag, so the
            // next click re-initialises; partScanBtn keeps its previous state.
            try
            {
                // Put Scanner in Stopped Mode
                CyberCs.ScSCalibrate(ConfigSettings.CV_CAL_STOPSCAN, 0);

                // Setup Configuration
                SetColorDepth();
                SetDPI();
                // Must follow SetColorDepth: it tests m_pixelFormat, which SetColorDepth has just
                // updated from the radios, and the threshold is only sent in 1bpp mode.
                SetBWThreshold();
                SetLight();
                SetGamma();

 
                // Put Scanner in Start Mode
                CyberCs.ScSCalibrate(ConfigSettings.CV_CAL_STARTSCAN, 0);

                //Force a Scan
                CyberCs.ScSCalibrate(ConfigSettings.CV_CAL_FORCESCAN, 0);

                m_statusMsg = "  ==>  Scanner Ready";
                // Part scanning is offered only after a full start sequence has succeeded.
                partScanBtn.Enabled = true;
            }
            catch (Exception ex)
            {
                m_statusMsg = "  ==>  Config Problem ";
                m_errorMsg = "  ==>  " + ex.Message;
                m_Scanner_Needs_Reset = true;
            }

        }

        private void SetGamma()
        {
            m_gammaValue = (int) numericUpDownGamma.Value;
            CyberCs.ScSCalibrate(ConfigSettings.CV_CAL_SET_GAMMA, m_gammaValue);
            // Clearing m_errorMsg here, and in SetLight, wipes whatever the label showed, a
            // barcode readout included.
            m_errorMsg = "";
        }

        private void SetLight()
        {
            m_lightValue = (int)numericUpDownLight.Value;
            CyberCs.ScSCalibrate(ConfigSettings.CV_CAL_SET_LIGHT, m_lightValue);
            m_errorMsg = "";
        }

        private void SetBWThreshold()
        {
            // Outside 1bpp mode nothing is sent and m_bwThresholdValue keeps its previous value.
            if (m_pixelFormat == PixelFormat.Format1bppIndexed )
            { 
                m_bwThresholdValue = (int)numericUpDownBWThreshold.Value;
                CyberCs.ScSCalibrate(ConfigSettings.CV_CAL_SET_BW, m_bwThresholdValue);
                m_errorMsg = "";
            }
            else
            {
                m_errorMsg = "  ==>  B/W Threshold only applies in B/W mode";
            }
        }

        private void SetDPI()
        {
            // When neither radio is checked no device code is sent.
            if (radioButton200DPI.Checked)
            {
                CyberCs.ScSCalibrate(ConfigSettings.CV_CAL_SET_DEV, (int)DeviceCode.EDEV200A4_1728);
            }
            else
                if (radioButton300DPI.Checked)
            {
                    CyberCs.ScSCalibrate(ConfigSettings.CV_CAL_SET_DEV, (int)DeviceCode.EDEV300A4_2592);
            }
        }

        /// <summary>
        /// B/W sends one CV_CAL_SET_RESO code. Greyscale and full colour each send a mode code and
        /// then a second numeric CV_CAL_SET_RESO value. m_pixelFormat is kept in step for the
        /// callbacks and SetBWThreshold.
        /// </summary>
        private void SetColorDepth()
        {
            if (radioButtonBW.Checked)
            {
                CyberCs.ScSCalibrate(ConfigSettings.CV_CAL_SET_RESO, (int)Resolutions.EACRmFULL2);
                m_pixelFormat = PixelFormat.Format1bppIndexed;
            }
            else
                if (radioButtonGrayScale.Checked)
            {
                CyberCs.ScSCalibrate(ConfigSettings.CV_CAL_SET_RESO, (int)Resolutions.EACRmHALF256);
                CyberCs.ScSCalibrate(ConfigSettings.CV_CAL_SET_RESO, 128);
                
                m_pixelFormat = PixelFormat.Format8bppIndexed;
            }
            else if (radioButtonFullColour.Checked)
            {
                CyberCs.ScSCalibrate(ConfigSettings.CV_CAL_SET_RESO, (int)Resolutions.EACRmFULL256);
                CyberCs.ScSCalibrate(ConfigSettings.CV_CAL_SET_RESO, 96);

                m_pixelFormat = PixelFormat.Format24bppRgb;
            }
        }

        

        /// <summary>
        /// Takes ownership of image. At 20 stored, image 0 is disposed and removed, and the new one
        /// lands at index 19 as current. The box gets a copy scaled to its height, width by aspect
        /// ratio: 1728x2400 in a 758-high box gives ratio 0.72 and width 545.
        /// </summary>
        private void ReceiveImage(Bitmap image)
        {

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

            float ratio = image.Width / (float)image.Height;
            Bitmap resizedBitmap = new Bitmap(image,(int)(scannedImageBox.Size.Height * ratio), scannedImageBox.Size.Height);
            // The previous display copy is disposed before replacement; the stored originals are
            // not touched.
            scannedImageBox.Image?.Dispose();
            scannedImageBox.Image = resizedBitmap;

            // After a receive the index is always the last, so Next is disabled and Previous is
            // enabled when two or more images are stored.
            nextImageBtn.Enabled = m_currentImageIndex < (m_images.Count - 1);
            PreviousImageBtn.Enabled = m_currentImageIndex > 0;
        }

        private void nextImageBtn_Click(object sender, EventArgs e)
        {
            // Moves one step toward the newest image and redisplays it with the same scaling as
            // ReceiveImage.
            if (m_currentImageIndex < (m_images.Count - 1))
            {
                m_currentImageIndex++;
                Bitmap image = m_images.ElementAt(m_currentImageIndex);
                float ratio = image.Width / (float)image.Height; 
                Bitmap resizedBitmap = new Bitmap(image, (int) (scannedImageBox.Size.Height * ratio), scannedImageBox.Size.Height);
                scannedImageBox.Image?.Dispose();
                scannedImageBox.Image = resizedBitmap;

                nextImageBtn.Enabled = m_currentImageIndex < (m_images.Count - 1);
                PreviousImageBtn.Enabled = m_currentImageIndex > 0;
            }
          
        }

        private void PreviousImageBtn_Click(object sender, EventArgs e)
        {
            // The Previous button is disabled whenever the index is 0, so in normal use this runs
            // with an index of 1 or more.
            if (m_currentImageIndex >= 0)
            {
                m_currentImageIndex--;
                Bitmap image = m_images.ElementAt(m_currentImageIndex);
                float ratio = image.Width / (float)image.Height;
                Bitmap resizedBitmap = new Bitmap(image, (int)(scannedImageBox.Size.Height * ratio), scannedImageBox.Size.Height);
                scannedImageBox.Image?.Dispose();
                scannedImageBox.Image = resizedBitmap;

                nextImageBtn.Enabled = m_currentImageIndex < (m_images.Count - 1);
                PreviousImageBtn.Enabled = m_currentImageIndex > 0;
            }
        }

        /// <summary>
        /// Registers three part entries of 100 with the part-image callback. The reset flag makes
        /// the next Ready for Scan click re-run InitScanner, which registers the empty part setup
        /// again.
        /// </summary>
        private void partScanBtn_Click(object sender, EventArgs e)
        {
            int[] partPercents = new int[3] { 100, 100, 100 };
            CyberCs.ScSetupPartScan(partPercents, partPercents.Length, m_partImageCallback);
            m_Scanner_Needs_Reset = true;
        }

        private void rejectBtn_Click(object sender, EventArgs e)
        {
            CyberCs.ScRejectPaper();
        }

        /// <summary>
        /// Toggles the CpuEater between running and stopped on each click.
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
        /// The label text is rebuilt on every tick from the shared strings, so messages set on
        /// other threads by callbacks appear here.
        /// </summary>
        private void paperStatusTm_Tick(object sender, EventArgs e)
        {
            // Non-zero if paper is present
            int paperPresent = CyberCs.ScSCalibrate(ConfigSettings.CV_CAL_PAPER, 0);

            if ( paperPresent != 0 )
            {
                paperLbl.Text = "Paper Detected " + m_statusMsg + m_errorMsg;
            }
            else
            {
                paperLbl.Text = "No Paper " + m_statusMsg + m_errorMsg;
            }

        }

        /// <summary>
        /// The radio and numeric handlers push a setting straight away, without the stop/start
        /// around it that StartScnBtn_Click uses.
        /// </summary>
        private void radioButtonGrayScale_CheckedChanged(object sender, EventArgs e)
        {
            // Switching radios raises CheckedChanged on both the old and the new one, so this can
            // run twice; each run reads the current Checked states.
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

        private void radioButton200DPI_CheckedChanged(object sender, EventArgs e)
        {
            SetDPI();
        }

        private void radioButton300DPI_CheckedChanged(object sender, EventArgs e)
        {
            SetDPI();
        }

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

        private void CalibrateBtn_Click(object sender, EventArgs e)
        {
            // Stops scanning, asks for a blank A4 sheet and recalibrates only on OK. A result
            // above zero counts as success. Scanning is restarted whether the dialog was confirmed
            // or cancelled.
            string strMessage = "";

            try
            {
                //STOP SCAN
                CyberCs.ScSCalibrate(ConfigSettings.CV_CAL_STOPSCAN, 0);

                if (MessageBox.Show("Insert Blank A4 sheet of paper and then click OK", "ReCalibration",
                                    MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
                {
                    if (CyberCs.ScSCalibrate(ConfigSettings.CV_CAL_RECALIBRATE, 0) > 0)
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


                //RESTART SCAN
                CyberCs.ScSCalibrate(ConfigSettings.CV_CAL_STARTSCAN, 0);

            }
            catch (Exception ex)
            {
                // On an exception the error is shown in a dialog and scanning is still restarted
                // before leaving.
                m_statusMsg = " ==> Error Calibrating scanner";
                m_errorMsg = " ==> " + ex.Message;

                strMessage = m_statusMsg + " " + m_errorMsg;
                MessageBox.Show(strMessage, "ReCalibration Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                CyberCs.ScSCalibrate(ConfigSettings.CV_CAL_STARTSCAN, 0);
                return;
            }
        }

        /// <summary>
        /// Runs in the scanner's callback, not on the UI thread, so the form is touched only
        /// through Invoke.
        /// </summary>
        void ScanDataHandler(ref CyberImg img)
        {
            // The scan is copied out of the callback's buffer: a 24bpp bitmap built on that
            // buffer in place reads it wrongly under Mono's GDI+.
            Bitmap b = CyberSc.CyberImgToBitmap(ref img);
            if (m_pixelFormat == PixelFormat.Format8bppIndexed)
            {
                // Applied before the copy below, so the copy gets grey levels rather than the
                // default indexed palette.
                b.Palette = m_greyPalette;
            }
        
            // Rotate180FlipX equals a vertical flip: rows are reversed top to bottom and
            // left/right is kept.
            b.RotateFlip(RotateFlipType.Rotate180FlipX);
            
            // Invoke blocks until ReceiveImage has taken its own copy, so b can be disposed right
            // after.
            Invoke(new Action(() =>
            {
                ReceiveImage(new Bitmap(b));
            }));
            b.Dispose();
        }

        /// <summary>
        /// Same conversion as ScanDataHandler for part images, which then returns true to its
        /// caller.
        /// </summary>
        private bool ScanPartDataHandler(ref CyberImg img)
        {
            Bitmap b = CyberSc.CyberImgToBitmap(ref img);
            
            if (m_pixelFormat == PixelFormat.Format8bppIndexed)
            {
                b.Palette = m_greyPalette;
            }
            
            b.RotateFlip(RotateFlipType.Rotate180FlipX);


            Invoke(new Action(() =>
            {
                ReceiveImage(new Bitmap(b));
            }));
            b.Dispose();

            return true;
            
        }

        // Generic Error Message handler to allow debug info from the scanner
        // or bar code information
        void ErrorMessageHandler(int dwError, UIntPtr dwType)
        {
            // dwError is read as a cvErrors code; each case sets the strings the timer displays.
            switch ((cvErrors)dwError)
            {
                case cvErrors.CV_BARCODE:
                    // For CV_BARCODE and CV_DEBUG, dwType carries a pointer to an ANSI string. It is
                    // cast through ulong and long because IntPtr has no direct conversion from UIntPtr.
                    IntPtr pDataType = (IntPtr)(long)dwType.ToUInt64();
                    string readmessage = Marshal.PtrToStringAnsi(pDataType);
                    // A blank status leaves the label showing paper state and the barcode text.
                    m_statusMsg = " ";
                    m_errorMsg = "  ==>  Barcode Read: " + readmessage;
                    break;
                case cvErrors.CV_DEBUG:
                    IntPtr pDataType1 = (IntPtr)(long)dwType.ToUInt64();
                    string debugmessage = Marshal.PtrToStringAnsi(pDataType1);
                    m_statusMsg = " ==> Error ";
                    m_errorMsg = "  ==>  Debug: " + debugmessage;
                    m_Scanner_Needs_Reset = true;
                    break;
                case cvErrors.CV_SCANNER_NOT_CONNECTED:
                    m_statusMsg = " ==> Error ";
                    m_errorMsg = "  ==>  Scanner Not Connected";
                    m_Scanner_Needs_Reset=true;
                    break;
                case cvErrors.CV_SCANNER_ERROR_CALIB:
                    m_statusMsg = " ==> Error ";
                    m_errorMsg = "  ==>  Scanner Calibration Error";
                    m_Scanner_Needs_Reset = true;
                    break;
                // User abort, barcode and checksum codes leave the reset flag unchanged. All other
                // codes force a re-init.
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

            // Every code, including barcode reads, is also written to the console.
            System.Console.WriteLine(m_statusMsg + m_errorMsg);
        }
    }
}
