using System;

namespace CyberScExtend
{
	/// <summary>
	/// Values for the <paramref name="dwParam"/> parameter of <see cref="Scanner.ConfigScanner"/>
	/// </summary>
	public enum ConfigSettings
	{
		/// <summary>
		/// Stop scanner
		/// </summary>
		CV_CAL_STOPSCAN = 0,
		/// <summary>
		/// Command the scanning head to move the calibration bar to the main scanning window, illuminate the CCD array, adjust the threshold, how 
		///caches and adjusts the grayscale image settings
		/// </summary>
		CV_CAL_CALIBRATE = 1,
		/// <summary>
		/// Set the black and white dot switching threshold wParam range [0,255]
		/// </summary>
		CV_CAL_SET_BW,
		/// <summary>
		/// Metrics to obtain the current preset black and white dot conversion threshold value
		/// </summary>
		CV_CAL_GET_BW,
		/// <summary>
		/// Settings scan resolution 
		/// wParam can be one of	<see cref="Resolutions.EACRmFULL256"/>,
		///						<see cref="Resolutions.EACRmHALF256"/>,
		///						<see cref="Resolutions.EACRmFULL2"/>
		/// </summary>
		CV_CAL_SET_RESO,
		/// <summary>
		/// Metrics the resolution of the current scans
		/// </summary>
		CV_CAL_GET_RESO,
		/// <summary>
		/// Start Scanner
		/// </summary>
		CV_CAL_STARTSCAN,
		/// <summary>
		/// Metrics the current backlight setting
		/// </summary>
		CV_CAL_GET_LIGHT,
		/// <summary>
		/// Settings the backlight value [0,7]
		/// </summary>
		CV_CAL_SET_LIGHT,
		/// <summary>
		/// Get the device information
		/// Returns one of	<see cref="DeviceCode.EDEV200A4_1728"/> or
		///					<see cref="DeviceCode.EDEV300A4_2592"/>
		/// </summary>
		CV_CAL_GET_DEV,
		/// <summary>
		/// Set the enum codes for available devices
		/// Must be one of	<see cref="DeviceCode.EDEV200A4_1728"/> or
		///					<see cref="DeviceCode.EDEV300A4_2592"/>
		/// </summary>
		CV_CAL_SET_DEV,
		/// <summary>
		/// The scanner will attempt to move to the main scan zone and perform one iteration 
		/// of all phases of the scan routine. calibration coefficients are set to default.
		/// </summary>
		CV_CAL_FORCESCAN,
		/// <summary>
		/// Toggles the jam detection function on or off
		/// </summary>
		CV_CAL_TOGGLE_JAM = 23,
		/// <summary>
		/// Obtains the paper code. This code represents the presence or absence of paper in the 
		/// pinch roller mechanism. 
		/// </summary>
		CV_CAL_PAPER,
		/// <summary>
		/// Sets the gamma correction table for grayscale images. If <paramref name="lParam"/> 
		/// is not null it must point to a buffer containing a block of memory 1024 bytes long 
		/// that can be copied to the library. 
		/// </summary>
		CV_CAL_SET_GAMMA = 29,
		/// <summary>
		/// Obtains the gamma correction table for grayscale images. If <paramref name="lParam"/> is not null 
		/// it must point to a buffer containing a block of memory 1024 a bytes long, that can be copied from 
		/// the library.
		/// </summary>

		CV_CAL_GET_GAMMA,
		/// <summary>
		/// Obtains the status of the scanning process when it is busy
		/// </summary>
		CV_CAL_STATUS_ACTIVITY = 37,
		/// <summary>
		/// The scanner will attempt to move to the main scan zone if paper is detected, allow the operator 
		/// to position paper for scanning by listening to the pinch roller motor position and then start the scanning sequence.
		/// </summary>
		CV_CAL_FORCESCAN_STAY = 46,
		/// <summary>
		/// The scanner will perform the dummy scan sequence, followed by full calibration. It will allow the operator to position paper for scanning by listening to the 
		/// pinch roller motor position and then start the scanning sequence.
		/// </summary>
		CV_CAL_RECALIBRATE
	}

	/// <summary>
	/// Layout consumed by native code: field order and types must not change, since the struct
	/// relies on the default sequential layout and any reorder or resize shifts every later offset.
	/// </summary>
	public struct CyberImg
	{
		/// <summary>
		/// Pointers are owned by the scanner library; the host reads through them but does not free
		/// them.
		/// </summary>
		public IntPtr pIm;
		public IntPtr pCoef;
		public IntPtr pGamma;
		public IntPtr pTDens;
		public IntPtr pTSwap;
		public int lTime;
		public Int16 wWidBy;
		public Int16 wWid;
		public Int16 wHei;
		public Int16 wNoClr;
		public byte bPlanes;
		public byte bType;
		public byte bRet;
	}

	public enum DeviceCode
	{
		/// <summary>
		/// Values are not contiguous; code 2 is not defined here, so casting an arbitrary int from
		/// CV_CAL_GET_DEV may yield an unnamed value.
		/// </summary>
		EDEV200A4_1728 = 1,
		EDEV300A4_2592 = 3
	}

	public enum Resolutions
	{
		/// <summary>
		/// Numbering must stay 0, 1, 2 because these values are passed directly as wParam for
		/// CV_CAL_SET_RESO.
		/// </summary>
		EACRmFULL256 = 0,
		EACRmHALF256,
		EACRmFULL2
	}

	[Flags]
	public enum ScannerStatus : int
	{
		/// <summary>
		/// Bits 0-6 are independent flags and may be set together, e.g. SS_LOADED | SS_THREAD |
		/// SS_BUSY = 7.
		/// </summary>
		SS_LOADED = 1 << (0),               // Module loaded and dialog initialized
		SS_THREAD = 1 << (1),               // Thread created ok 
		SS_BUSY = 1 << (2),                 // Scanner is busy 
		SS_STOPPED = 1 << (3),              // Module was stopped
		SS_SCANNING = 1 << (4),	            // Scanning is in progress - buffers are valid
		SS_CALLBACK = 1 << (5),             // scanner originated error 
		SS_OSCILLO = 1 << (6),              // Calibration oscillo
		/// <summary>
		/// Multi-bit field, not a flag: the paper code sits in bits 8-15, so read it as (status
		/// &amp; SS_PAPER) &gt;&gt; 8, e.g. 0x00000300 gives paper code 3.
		/// </summary>
		SS_PAPER = 0x0000FF00,              // Paper code
		/// <summary>
		/// Counter held in bits 16-23, read as (status &amp; SS_POLL) &gt;&gt; 16; it wraps after
		/// 255, so compare values only for change, not order.
		/// </summary>
		SS_POLL = 0x00FF0000,               // Poll timer counter rollover
	}

	/// <summary>
	/// Ordered by severity, lower is worse, so a comparison such as type &lt; CV_NO_ERROR detects
	/// any problem.
	/// </summary>
	public enum cvErrorType
	{
		CV_FATAL_ERROR = 0,
		CV_ERROR = 1,
		CV_WARNING = 2,
		CV_NO_ERROR = 3
	}

	/// <summary>
	/// Unsigned so values match the native error codes bit for bit; zero means not connected, not
	/// success.
	/// </summary>
	public enum cvErrors : uint
	{
		CV_SCANNER_NOT_CONNECTED = 0,
		CV_SCANNER_ERROR_CALIB = 1,
		CV_PRINTER_ERROR = 2,
		CV_PRINTER_OFFLINE = 3,
		CV_PRINTER_PAPER_ERROR = 4,
		CV_BARCODE = 5,
		CV_DEBUG = 6,
		CV_PRINTER_COVER_ERROR = 7,
		CV_PRINTER_HEAD_UNLOAD = 8,
		CV_PIPE_BROKEN = 9,
		CV_PRINTER_NEARLY_OUT = 10,
		CV_BARCODE_CHECKSUM_BAD = 11,
		CV_OCR = 12,
		CV_SCAN_ABORTED = 13,
	}
}
