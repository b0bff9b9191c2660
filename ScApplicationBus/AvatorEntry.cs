/*
 * A settable record for one avatar that pairs its cid and display position with the driver,
 * version, platform and product it belongs to. It also carries two flags and has no behaviour.
 */
namespace ScApplicationBus
{
    /// <summary>
    /// 呼出しCIDごとのアバター情報。BootDrivers が埋め、AvatorListEntity でクライアントへ渡る。
    /// </summary>
    public class AvatorEntry
    {
        public string AvatorName { get; set; }
        public int cid { get; set; }
        public int DisplayIndex { get; set; }
        public string DrvName { get; set; }
        public string DrvVersion { get; set; }
        public int Platform { get; set; }
        public string ProdName { get; set; }
        public bool IsAlias { get; set; }
        public bool IsOutsideList { get; set; }
    }
}
