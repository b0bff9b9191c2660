/*
 * Extends the shared AvatorParam with a user-list index and a set of Friendly control wrappers:
 * the main window, the talk text box, play and save buttons, and four parameter text boxes.
 */
using Ong.Friendly.FormsStandardControls;

namespace ScDriver.AItalk3
{
    class AvatorParam : ScDriver.AvatorParam {
        /// <summary>
        /// Stays null until the controls are assigned.
        /// </summary>
        public AvatorUIParam AvatorUI = null;
        public int IndexOfUserList = 0;
    }
    class AvatorUIParam {
        public Codeer.Friendly.Windows.Grasp.WindowControl MainWindow = null;
        public Codeer.Friendly.Windows.Grasp.WindowControl TalkTextBox = null;
        public FormsButton PlayButton = null;
        public FormsButton SaveButton = null;
        public FormsTextBox VolumeText = null;
        public FormsTextBox SpeedText = null;
        public FormsTextBox PitchText = null;
        public FormsTextBox IntonationText = null;
    }
}
