namespace ScDriver.VoiceroidEx
{
    /// <summary>
    /// VOICEROID+ EX ドライバ。画面構成が AITalk3 と同じなので、動作は AITalk3 ドライバのまま定数だけが異なる。
    /// </summary>
    public class ScDeviceDriver : ScDriver.AItalk3.ScDeviceDriver, IScBaseDriver
    {
        private const string DrvName = "VOICEROIDEX.Driver@voicedriver.example";
        private const string DrvVersion = "20250101/c";
        private const string DrvProdName = "VOICEROID+ EX";
        private const int CidBase = 1000;
        private const int MaxAvators = 1000;     // 次のドライバのCidBaseを越えない
        private const string MainWindowTitle = @"^VOICEROID\+ EX";

        public ScDeviceDriver(ScSpeakerDefinition[] list)
            : base(list, DrvName, DrvVersion, DrvProdName, CidBase, MaxAvators, MainWindowTitle)
        {
        }
    }
}
