/*
 * Binds LMROID to the VoiceVox driver with its own constants. The one-argument constructor chains
 * to the two-argument one with a local default endpoint, which a caller can replace by passing
 * another URI.
 */
namespace ScDriver.LmRoid
{
    /// <summary>
    /// LMROID ドライバ。動作は VoiceVox ドライバと同じで、定数だけが異なる。
    /// </summary>
    public class ScDeviceDriver : ScDriver.VoiceVox.ScDeviceDriver, IScBaseDriver
    {
        private const string DrvName = "LMROID.Driver@speechdriver.example";
        private const string DrvVersion = "20241210/b";
        private const string DrvProdName = "LMROID";
        private const int CidBase = 20000;


        public ScDeviceDriver(ScSpeakerDefinition[] list) : this(list, "http://127.0.0.1:50073") {
        }


        public ScDeviceDriver(ScSpeakerDefinition[] list, string uriStr)
            : base(list, uriStr, DrvName, DrvVersion, DrvProdName, CidBase, EnumScDriver.ScDrvLmRoid) {
        }
    }
}
