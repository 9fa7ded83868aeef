using Xunit;
using static ScannerTests.Sheets;

namespace ScannerTests
{
    /// <summary>
    /// What only ScanDemo's window does; the jobs both windows share are in WindowTests.
    /// </summary>
    public class ScanDemoTests
    {
        [Fact]
        public void StartInitialisesTheScanner()
        {
            Run(typeof(ScanDemo.MainWindow), (paper, window) =>
                Assert.Contains("No Paper   ==>  Scanner Initialized:  DLL Internal version: 3", Status(window, "Initialized")));
        }
    }
}
