// Stand-in for Codeer.Friendly.Dynamic (not served by NuGet): late-bound access to the objects
// behind a window of the attached process.
using Codeer.Friendly.Windows.Grasp;
using Ong.Friendly.FormsStandardControls;

namespace Codeer.Friendly.Dynamic
{
    public static class FriendlyDynamicExtensions
    {
        public static dynamic Dynamic(this WindowControl window)
        {
            throw Unavailable.Remote("WindowControl.Dynamic");
        }

        public static dynamic Dynamic(this FormsToolStrip toolStrip)
        {
            throw Unavailable.Remote("FormsToolStrip.Dynamic");
        }
    }
}
