// Stand-in for Codeer.Friendly.Windows.Grasp (not served by NuGet): windows of the attached
// process, found from its top-most window by z-order index paths.
using Codeer.Friendly.Windows;

namespace Codeer.Friendly.Windows.Grasp
{
    public class WindowControl
    {
        WindowControl() { }

        public static WindowControl FromZTop(WindowsAppFriend app)
        {
            throw Unavailable.Remote("WindowControl.FromZTop");
        }

        public WindowControl IdentifyFromZIndex(params int[] zIndex)
        {
            throw Unavailable.Remote("WindowControl.IdentifyFromZIndex");
        }
    }
}
