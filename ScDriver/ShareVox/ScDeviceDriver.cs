/*
 * Binds SHAREVOX to the VoiceVox driver with its own constants. The one-argument constructor
 * chains to the two-argument one with a local default endpoint, which a caller can override by
 * passing another URI.
 */
namespace ScDriver.ShareVox
{
    /// <summary>
    /// SHAREVOX ドライバ。動作は VoiceVox ドライバと同じで、定数だけが異なる。
    /// </summary>
    public class ScDeviceDriver : ScDriver.VoiceVox.ScDeviceDriver, IScBaseDriver
    {
        private const string DrvName = "SHAREVOX.Driver@speechdriver.example";
        private const string DrvVersion = "20241210/b";
        private const string DrvProdName = "SHAREVOX";
        private const int CidBase = 30000;


        public ScDeviceDriver(ScSpeakerDefinition[] list) : this(list, "http://127.0.0.1:50025") {
        }


        public ScDeviceDriver(ScSpeakerDefinition[] list, string uriStr)
            : base(list, uriStr, DrvName, DrvVersion, DrvProdName, CidBase, EnumScDriver.ScDrvShareVox) {
        }
    }
}
