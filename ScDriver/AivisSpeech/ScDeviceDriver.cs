/*
 * Sets up the shared VoiceVox driver for AivisSpeech by handing its own name, version, product
 * name, CID base and driver kind to the base constructor.
 */
namespace ScDriver.AivisSpeech
{
    /// <summary>
    /// AivisSpeech ドライバ。動作は VoiceVox ドライバと同じで、定数だけが異なる。
    /// </summary>
    public class ScDeviceDriver : ScDriver.VoiceVox.ScDeviceDriver, IScBaseDriver
    {
        private const string DrvName = "AivisSpeech.Driver@speechdriver.example";
        private const string DrvVersion = "20241210/b";
        private const string DrvProdName = "AivisSpeech";
        /// <summary>
        /// Passed to the base as its CID base value, kept apart from the 160000 used by the 2nd
        /// driver.
        /// </summary>
        private const int CidBase = 70000;


        /// <summary>
        /// With no address given, the driver uses port 10101 on the local machine.
        /// </summary>
        public ScDeviceDriver(ScSpeakerDefinition[] list) : this(list, "http://127.0.0.1:10101") {
        }


        public ScDeviceDriver(ScSpeakerDefinition[] list, string uriStr)
            : base(list, uriStr, DrvName, DrvVersion, DrvProdName, CidBase, EnumScDriver.ScDrvAivisSpeech) {
        }
    }
}
