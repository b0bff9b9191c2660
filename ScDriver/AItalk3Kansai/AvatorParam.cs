/*
 * Holds per-avatar data for this driver: the subclass adds an integer index and an AvatorUIParam
 * of Friendly control wrappers for the talk text, play and save buttons, and the volume, speed,
 * pitch and intonation boxes.
 */
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;

using Codeer.Friendly.Windows.Grasp;
using Codeer.Friendly.Dynamic;
using Ong.Friendly.FormsStandardControls;
using RM.Friendly.WPFStandardControls;

namespace ScDriver.AItalk3Kansai
{
    class AvatorParam : ScDriver.AvatorParam
    {
        public AvatorUIParam AvatorUI;
        public int IndexOfUserList;

        public AvatorParam() { }
    }

    //UIオブジェクトの取得情報

    class AvatorUIParam
    {
        /// <summary>
        /// Typed as a plain WindowControl, unlike every other field here, which uses a Forms
        /// wrapper.
        /// </summary>
        public WindowControl TalkTextBox;
        public FormsButton PlayButton;
        public FormsButton SaveButton;
        public FormsTextBox VolumeText;
        public FormsTextBox SpeedText;
        public FormsTextBox PitchText;
        public FormsTextBox IntonationText;

        public AvatorUIParam() { }
    }
}
