/*
 * Extends the base avatar parameters with an AvatorUIParam holding WPF slider wrappers for each
 * voice setting, positions on a preset tab, and a lock object.
 */
using System.Collections.Generic;
using RM.Friendly.WPFStandardControls;

namespace ScDriver.VOICEROID2
{
    class AvatorParam : ScDriver.AvatorParam
    {
        public AvatorUIParam AvatorUI;
        /// <summary>
        /// Each instance gets its own lock object, so locking on it serializes work on one
        /// parameter set only.
        /// </summary>
        public object LockObject = new object();
    }

    class AvatorUIParam
    {
        public int PresetTabIndex;
        public int IndexOnPresetTab;
        public WPFSlider VolumeSlider;
        public WPFSlider SpeedSlider;
        public WPFSlider PitchSlider;
        public WPFSlider IntonationSlider;
        public WPFSlider LongPauseSlider;
        public WPFSlider ShortPauseSlider;
        public Dictionary<int, WPFSlider> EmotionSliders;
        public Dictionary<string, int> EmotionSliderIndexs;
        public bool WithEmotionParams;
    }
}
