/*
 * Groups one avatar's preset-tab location, six fixed slider handles and its emotion sliders.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using RM.Friendly.WPFStandardControls;
using Codeer.Friendly.Dynamic;

namespace ScDriver.AItalk5
{
    class AvatorUIParam
    {
        /// <summary>
        /// Together with IndexOnPresetTab, this locates the avatar's entry among the preset tabs.
        /// </summary>
        public int PresetTabIndex;
        public int IndexOnPresetTab;
        public WPFSlider VolumeSlider;
        public WPFSlider SpeedSlider;
        public WPFSlider PitchSlider;
        public WPFSlider IntonationSlider;
        public WPFSlider LongPauseSlider;
        public WPFSlider ShortPauseSlider;
        public Dictionary<int, WPFSlider> EmotionSliders;
        /// <summary>
        /// Its int values have the same type as the keys of EmotionSliders.
        /// </summary>
        public Dictionary<string, int> EmotionSliderIndexs;
        public bool WithEmotionParams;
    }
}
