using Ong.Friendly.FormsStandardControls;

namespace ScDriver.SofTalk
{
    /// <summary>
    /// Every field stays null until assigned; all voices share the same controls.
    /// </summary>
    internal class AvatorUIParam
    {
        public FormsTextBox TalkTextBox;
        public FormsButton PlayButton;
        public FormsButton SaveButton;
        public FormsButton StopButton;
        public FormsTrackBar TrackBarVolume;
        public FormsTrackBar TrackBarSpeed;
        public FormsTrackBar TrackBarPitch;
    }
}
