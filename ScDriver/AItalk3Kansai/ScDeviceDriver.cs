/*
 * Registers AITalk3 Kansai voices through the AITalk3 window-automation driver, passing its own
 * name, a cid base of 6500 and its title pattern. The AITalk3 pattern excludes titles starting
 * with "AITalk3 Kansai", so the two drivers attach to different windows.
 */
namespace ScDriver.AItalk3Kansai
{
    /// <summary>
    /// AITalk3 Kansai ドライバ。画面構成が AITalk3 と同じなので、動作は AITalk3 ドライバのまま定数だけが異なる。
    /// </summary>
    public class ScDeviceDriver : ScDriver.AItalk3.ScDeviceDriver, IScBaseDriver
    {
        private const string DrvName = "AITalk3Kansai.Driver@voicedriver.example";
        private const string DrvVersion = "20250101/c";
        private const string DrvProdName = "AITalk3 Kansai";
        private const int CidBase = 6500;
        private const int MaxAvators = 500;     // 次のドライバのCidBaseを越えない
        private const string MainWindowTitle = @"^AITalk3 Kansai";

        public ScDeviceDriver(ScSpeakerDefinition[] list)
            : base(list, DrvName, DrvVersion, DrvProdName, CidBase, MaxAvators, MainWindowTitle)
        {
        }
    }
}
