/*
 * Gives the CeVio namespace its own AvatorParam, inheriting everything from ScDriver.AvatorParam.
 */
namespace ScDriver.CeVio
{
    class AvatorParam : ScDriver.AvatorParam
    {
        /// <summary>
        /// Only the base class's parameterless constructor runs here.
        /// </summary>
        public AvatorParam() { }
    }
}
