// Stand-in for Codeer.Friendly.Windows.Grasp (not served by NuGet): windows of the attached
// process, found from its top-most window by z-order index paths (WPF elements by their index
// path in the logical tree), the modal windows it opens, and window messages sent to them.
using System;
using Codeer.Friendly;
using Codeer.Friendly.Windows;

namespace Codeer.Friendly.Windows.Grasp
{
    public class WindowControl : IAppVarOwner
    {
        WindowControl() { }

        public AppVar AppVar { get { throw Unavailable.Remote("WindowControl.AppVar"); } }

        public static WindowControl FromZTop(WindowsAppFriend app)
        {
            throw Unavailable.Remote("WindowControl.FromZTop");
        }

        public WindowControl IdentifyFromZIndex(params int[] zIndex)
        {
            throw Unavailable.Remote("WindowControl.IdentifyFromZIndex");
        }

        public AppVar IdentifyFromLogicalTreeIndex(params int[] index)
        {
            throw Unavailable.Remote("WindowControl.IdentifyFromLogicalTreeIndex");
        }

        public WindowControl WaitForNextModal()
        {
            throw Unavailable.Remote("WindowControl.WaitForNextModal");
        }

        public void SetWindowText(string text)
        {
            throw Unavailable.Remote("WindowControl.SetWindowText");
        }

        public IntPtr SendMessage(int message, IntPtr wparam, IntPtr lparam)
        {
            throw Unavailable.Remote("WindowControl.SendMessage");
        }
    }
}
