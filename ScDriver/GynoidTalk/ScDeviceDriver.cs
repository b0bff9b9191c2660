/*
 * Reuses the VOICEROID2 window driver for GynoidTalk, passing its own name, version, product name,
 * CID base, avatar cap and main-window title pattern. The base does all of the attaching, voice
 * discovery and speaking.
 */
namespace ScDriver.GynoidTalk
{
    /// <summary>
    /// GynoidTalk ドライバ。画面構成が VOICEROID2 と同じなので、動作は VOICEROID2 ドライバのまま定数だけが異なる。
    /// </summary>
    public class ScDeviceDriver : ScDriver.VOICEROID2.ScDeviceDriver, IScBaseDriver
    {
        private const string DrvName = "GYNOIDTALK.Driver@voicedriver.example";
        private const string DrvVersion = "20250101/c";
        private const string DrvProdName = "GynoidTalk";
        /// <summary>
        /// This driver's CIDs start here; MaxAvators bounds how far above it they may go.
        /// </summary>
        private const int CidBase = 5000;
        private const int MaxAvators = 1000;     // 次のドライバのCidBaseを越えない
        private const string MainWindowTitle = @"^ガイノイドTalk";

        public ScDeviceDriver(ScSpeakerDefinition[] list)
            : base(list, DrvName, DrvVersion, DrvProdName, CidBase, MaxAvators, MainWindowTitle)
        {
        }
    }
}
