/*
 * Declares a ProdAvatorParams subclass whose constructor only calls the base constructor.
 */
using ScDriver.StaticResource;

namespace ScDriver.VvoxBase
{
    public class VoiceVoxParams : ProdAvatorParams 
    {
        public VoiceVoxParams() : base(){}
    }
}
