using ScDriver.StaticResource;

namespace ScDriver.VvoxBase
{
    /// <summary>
    /// Adds nothing to ProdAvatorParams; gives the COEIROINKv2 instances their own type.
    /// </summary>
    public class Coeiroinkv2Params : ProdAvatorParams
    {
        public Coeiroinkv2Params() : base() { }
    }
}
