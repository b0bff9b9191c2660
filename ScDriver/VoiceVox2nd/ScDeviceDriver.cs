/*
 * Provides a second VOICEVOX-compatible driver that reuses all the VoiceVox driver's behavior. It
 * passes its own product name, a CID base of 100000 and its own driver value, and the one-argument
 * constructor falls back to the same local address as the VoiceVox driver.
 */
namespace ScDriver.VoiceVox2nd
{
    /// <summary>
    /// VOICEVOX 2nd ドライバ。動作は VoiceVox ドライバと同じで、定数だけが異なる。
    /// </summary>
    public class ScDeviceDriver : ScDriver.VoiceVox.ScDeviceDriver, IScBaseDriver
    {
        private const string DrvName = "VOICEVOX.Driver@speechdriver.example";
        private const string DrvVersion = "20241210/b";
        private const string DrvProdName = "VOICEVOX2ND";
        private const int CidBase = 100000;


        public ScDeviceDriver(ScSpeakerDefinition[] list) : this(list, "http://127.0.0.1:50021") {
        }


        public ScDeviceDriver(ScSpeakerDefinition[] list, string uriStr)
            : base(list, uriStr, DrvName, DrvVersion, DrvProdName, CidBase, EnumScDriver.ScDrvVoiceVox2nd) {
        }
    }
}
