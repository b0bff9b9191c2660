// Stand-in for RM.Friendly.WPFStandardControls (not served by NuGet): WPF controls of the attached
// process. The signatures use no WPF type, so nothing of WPF is loaded at run time.
using Codeer.Friendly;

namespace RM.Friendly.WPFStandardControls
{
    public class WPFSlider
    {
        public WPFSlider(AppVar slider) { throw Unavailable.Remote("WPFSlider"); }
        public double Value { get { throw Unavailable.Remote("WPFSlider.Value"); } }
        public double Minimum { get { throw Unavailable.Remote("WPFSlider.Minimum"); } }
        public double Maximum { get { throw Unavailable.Remote("WPFSlider.Maximum"); } }
        public void EmulateChangeValue(double value) { throw Unavailable.Remote("WPFSlider.EmulateChangeValue"); }
    }

    public class WPFTabControl
    {
        public WPFTabControl(AppVar tabControl) { throw Unavailable.Remote("WPFTabControl"); }
        public int ItemCount { get { throw Unavailable.Remote("WPFTabControl.ItemCount"); } }
        public void EmulateChangeSelectedIndex(int index) { throw Unavailable.Remote("WPFTabControl.EmulateChangeSelectedIndex"); }
    }

    public class WPFListBox
    {
        public WPFListBox(AppVar listBox) { throw Unavailable.Remote("WPFListBox"); }
        public int ItemCount { get { throw Unavailable.Remote("WPFListBox.ItemCount"); } }
        public WPFListBoxItem GetItem(int index) { throw Unavailable.Remote("WPFListBox.GetItem"); }
        public void EmulateChangeSelectedIndex(int index) { throw Unavailable.Remote("WPFListBox.EmulateChangeSelectedIndex"); }
    }

    public class WPFListBoxItem : IAppVarOwner
    {
        WPFListBoxItem() { }
        public AppVar AppVar { get { throw Unavailable.Remote("WPFListBoxItem.AppVar"); } }
    }

    public class WPFTextBox
    {
        public WPFTextBox(AppVar textBox) { throw Unavailable.Remote("WPFTextBox"); }
        public void EmulateChangeText(string text) { throw Unavailable.Remote("WPFTextBox.EmulateChangeText"); }
    }

    public class WPFButtonBase
    {
        public WPFButtonBase(AppVar button) { throw Unavailable.Remote("WPFButtonBase"); }
        public bool IsEnabled { get { throw Unavailable.Remote("WPFButtonBase.IsEnabled"); } }
        public void EmulateClick(Async async) { throw Unavailable.Remote("WPFButtonBase.EmulateClick"); }
    }
}
