/*
 * Registers the COEIROINK v2 2nd engine through the VoiceVox driver. The one-argument constructor
 * supplies a local default endpoint, and both constructors pass this driver's name, version,
 * product name, CID base and enum tag to the base.
 */
namespace ScDriver.CoeiroInkv22nd
{
    /// <summary>
    /// COEIROINK v2 2nd ドライバ。動作は VoiceVox ドライバと同じで、定数だけが異なる。
    /// </summary>
    public class ScDeviceDriver : ScDriver.VoiceVox.ScDeviceDriver, IScBaseDriver
    {
        private const string DrvName = "COEIROINKv2.Driver@voicedrivers.example";
        private const string DrvVersion = "20241210/b";
        private const string DrvProdName = "COEIROINKv22ND";
        /// <summary>
        /// This driver's CIDs start here, kept apart from those of the other VoiceVox-based
        /// drivers.
        /// </summary>
        private const int CidBase = 110000;


        public ScDeviceDriver(ScSpeakerDefinition[] list) : this(list, "http://127.0.0.1:50032/v1") {
        }


        public ScDeviceDriver(ScSpeakerDefinition[] list, string uriStr)
            : base(list, uriStr, DrvName, DrvVersion, DrvProdName, CidBase, EnumScDriver.ScDrvCoeiroInkV22nd) {
        }
    }
}
