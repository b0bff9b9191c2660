/*
 * Derives a VvoxBase variant of ScDriver.AvatorParam that adds no members.
 */
using ScDriver.StaticResource;

namespace ScDriver.VvoxBase
{
    class AvatorParam : ScDriver.AvatorParam
    {
        public AvatorParam(){}
    }
}
