// Stand-in for RM.Friendly.WPFStandardControls (not served by NuGet): WPF controls of the attached
// process. The signatures use no WPF type, so nothing of WPF is loaded at run time.
using Codeer.Friendly;

namespace RM.Friendly.WPFStandardControls
{
    public class WPFSlider
    {
        public WPFSlider(AppVar slider) { throw Unavailable.Remote("WPFSlider"); }
    }
}
