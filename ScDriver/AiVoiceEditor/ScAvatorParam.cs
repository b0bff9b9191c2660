/*
 * Defines this driver's own avatar-parameter type and a set of data-contract classes that describe
 * a voice preset. The preset classes are plain property bags for `System.Runtime.Serialization`: a
 * preset holds a name, a voice name, numeric volume, speed, pitch and pitch-range values, two
 * pause lengths, a list of named style values, and one merged-voice container. The container lists
 * the voices that are merged and names the voice whose pitch is the base. No class here holds
 * logic.
 */
using ScDriver;

namespace ScDriver.AiVoiceEditor
{
    /// <summary>
    /// Adds no members to the shared base type. Inside this namespace, the unqualified name
    /// AvatorParam resolves to this class, so the device driver's `new AvatorParam()` creates
    /// instances of it.
    /// </summary>
    internal class AvatorParam
        : ScDriver.AvatorParam
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AvatorParam()
        {
        }
    }

    /// <summary>
    /// One entry of a merged voice, identified only by its voice name.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public class MergedVoice
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string VoiceName { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute()]
    public class MergedVoiceContainer
    {
        /// <summary>
        /// Names which of the merged voices supplies the base pitch.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string BasePitchVoiceName { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public MergedVoice[] MergedVoices { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute()]
    public class Style
    {
        /// <summary>
        /// A single named style weight of a preset, such as one emotion slider, with its numeric
        /// value.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Name { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public double Value { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute()]
    public class VoicePreset
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PresetName { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string VoiceName { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public double Volume { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public double Speed { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public double Pitch { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public double PitchRange { get; set; }

        /// <summary>
        /// The two pause lengths are unsigned integers, unlike the other numeric settings, which
        /// are doubles.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint MiddlePause { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint LongPause { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public Style[] Styles { get; set; }

        /// <summary>
        /// Serialized under the singular element name "MergedVoiceContainer" even though the
        /// property name is plural; it holds one container, not an array.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Name = "MergedVoiceContainer")]
        public MergedVoiceContainer MergedVoiceContainers { get; set; }
    }
}
