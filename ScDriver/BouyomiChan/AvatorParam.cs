using Ong.Friendly.FormsStandardControls;

namespace ScDriver.BouyomiChan
{
    /// <summary>
    /// Extends the shared avatar parameters with the voice window's controls.
    /// </summary>
    class AvatorParam : ScDriver.AvatorParam
    {
        public AvatorUIParam AvatorUI;
    }
}
