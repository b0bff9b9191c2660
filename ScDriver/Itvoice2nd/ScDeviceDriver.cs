/*
 * Second ITVOICE instance on the VoiceVox driver. It shares the first one's driver name and
 * default endpoint, but its own product name, CID base 150000 and enum tag keep its CIDs and
 * identity apart.
 */
namespace ScDriver.Itvoice2nd
{
    /// <summary>
    /// ITVOICE 2nd ドライバ。動作は VoiceVox ドライバと同じで、定数だけが異なる。
    /// </summary>
    public class ScDeviceDriver : ScDriver.VoiceVox.ScDeviceDriver, IScBaseDriver
    {
        private const string DrvName = "ITVOICE.Driver@speechdriver.example";
        private const string DrvVersion = "20241210/b";
        private const string DrvProdName = "ITVOICE2ND";
        private const int CidBase = 150000;


        public ScDeviceDriver(ScSpeakerDefinition[] list) : this(list, "http://127.0.0.1:49540") {
        }


        public ScDeviceDriver(ScSpeakerDefinition[] list, string uriStr)
            : base(list, uriStr, DrvName, DrvVersion, DrvProdName, CidBase, EnumScDriver.ScDrvITvoice2nd) {
        }
    }
}
