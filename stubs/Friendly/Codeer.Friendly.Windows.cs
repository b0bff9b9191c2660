// Stand-in for Codeer.Friendly.Windows (not served by NuGet): attaching to a running Windows
// program, which cannot be done here.
using System.Diagnostics;

namespace Codeer.Friendly.Windows
{
    public class WindowsAppFriend : System.IDisposable
    {
        public WindowsAppFriend(Process process)
        {
            throw Unavailable.Remote("WindowsAppFriend(" + process.ProcessName + ")");
        }

        // Nothing is ever attached here, so there is nothing to release.
        public void Dispose() { }
    }
}
