/*
 * Groups the Friendly-wrapped controls of one voice window: the talk text box, play, save and
 * cancel buttons, and volume, speed and tone track bars.
 */
using Codeer.Friendly.Windows.Grasp;
using Ong.Friendly.FormsStandardControls;

namespace ScDriver.BouyomiChan
{
    internal class AvatorUIParam
    {
        public FormsTextBox TalkTextBox;
        public FormsToolStripButton PlayButton;
        public FormsToolStripButton SaveButton;
        public FormsToolStripButton CancelButton;
        public FormsTrackBar TrackBarVolume;
        public FormsTrackBar TrackBarSpeed;
        public FormsTrackBar TrackBarTone;
    }
}
