// Stand-in for Ong.Friendly.FormsStandardControls (not served by NuGet): Windows Forms controls of
// the attached process. Every member would act inside that process.
using Codeer.Friendly;
using Codeer.Friendly.Windows.Grasp;

namespace Ong.Friendly.FormsStandardControls
{
    public class FormsComboBox
    {
        public FormsComboBox(WindowControl window) { throw Unavailable.Remote("FormsComboBox"); }
        public int ItemCount { get { throw Unavailable.Remote("FormsComboBox.ItemCount"); } }
        public void EmulateChangeSelect(int index) { throw Unavailable.Remote("FormsComboBox.EmulateChangeSelect"); }
        public string GetItemText(int index) { throw Unavailable.Remote("FormsComboBox.GetItemText"); }
    }

    public class FormsTabControl
    {
        public FormsTabControl(WindowControl window) { throw Unavailable.Remote("FormsTabControl"); }
        public void EmulateTabSelect(int index) { throw Unavailable.Remote("FormsTabControl.EmulateTabSelect"); }
    }

    public class FormsTextBox
    {
        public FormsTextBox(WindowControl window) { throw Unavailable.Remote("FormsTextBox"); }
        public string Text { get { throw Unavailable.Remote("FormsTextBox.Text"); } }
        public void EmulateChangeText(string text) { throw Unavailable.Remote("FormsTextBox.EmulateChangeText"); }
    }

    public class FormsTrackBar
    {
        public FormsTrackBar(WindowControl window) { throw Unavailable.Remote("FormsTrackBar"); }
        public int Value { get { throw Unavailable.Remote("FormsTrackBar.Value"); } }
        public int Minimum { get { throw Unavailable.Remote("FormsTrackBar.Minimum"); } }
        public int Maximum { get { throw Unavailable.Remote("FormsTrackBar.Maximum"); } }
        public void EmulateChangeValue(int value) { throw Unavailable.Remote("FormsTrackBar.EmulateChangeValue"); }
    }

    public class FormsToolStrip : IAppVarOwner
    {
        public FormsToolStrip(AppVar toolStrip) { throw Unavailable.Remote("FormsToolStrip"); }
        public AppVar AppVar { get { throw Unavailable.Remote("FormsToolStrip.AppVar"); } }
    }

    public class FormsToolStripButton
    {
        public FormsToolStripButton(AppVar item) { throw Unavailable.Remote("FormsToolStripButton"); }
        public bool Enabled { get { throw Unavailable.Remote("FormsToolStripButton.Enabled"); } }
        public void EmulateClick(Async async) { throw Unavailable.Remote("FormsToolStripButton.EmulateClick"); }
    }

    public class FormsButton
    {
        public FormsButton(WindowControl window) { throw Unavailable.Remote("FormsButton"); }
        public bool Enabled { get { throw Unavailable.Remote("FormsButton.Enabled"); } }
        public void EmulateClick(Async async) { throw Unavailable.Remote("FormsButton.EmulateClick"); }
    }
}
