using Ong.Friendly.FormsStandardControls;

namespace ScDriver.SofTalk
{
    /// <summary>
    /// Extends the shared avatar parameters with the main window's controls.
    /// </summary>
    class AvatorParam : ScDriver.AvatorParam
    {
        public AvatorUIParam AvatorUI;
    }
}
