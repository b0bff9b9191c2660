/*
 * Defines the driver kinds, the voice-effect names, the save-action kinds, a speaker definition
 * record, the common driver interface and an abstract base for drivers. The base keeps an
 * AvatorParams table keyed by CID, and its per-CID accessors go through ConvertAvatorIndex, which
 * throws unless IsAlive is true and the CID is a key. Setters clamp values into each entry's
 * min/max range, and getters throw on unknown names. MakeAvatorParams2 turns either the default or
 * the current tables into nested string-keyed dictionaries. Playback, saving, device selection and
 * reset are virtual no-ops that return zero or empty results.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace ScDriver {
    /// <summary>
    /// Members take implicit values starting at 0 in declaration order, so inserting one anywhere
    /// but the end shifts the numeric value of every later member.
    /// </summary>
    public enum EnumScDriver {
        ScDrvVoiceroidEx,
        ScDrvVoiceroid2,
        ScDrvCevio,
        ScDrvBouyomiChan,
        ScDrvGynoidTalk,
        ScDrvAItalk3,
        ScDrvAItalk3Kansai,
        ScDrvSofTalk,
        ScDrvAIVoice,
        ScDrvCevioAI,
        ScDrvVoiceVox,
        ScDrvCoeiroInk,
        ScDrvLmRoid,
        ScDrvShareVox,
        ScDrvITvoice,
        ScDrvSAPI5,
        ScDrvSAPI5_64,
        ScDrvSpeechPlatform,
        ScDrvSpeechPlatform_64,
        ScDrvSoundEffect,
        ScDrvVoicePeak,
        ScDrvCoeiroInkV2,
        ScDrvAIVoiceAPI,
        ScDrvVoiceVoxNemo,
        ScDrvAItalk5,
        ScDrvAivisSpeech,
        // 1.1.21 /A/
        ScDrvVoiceVox2nd,
        ScDrvVoiceVoxNemo2nd,
        ScDrvCoeiroInkV22nd,
        ScDrvLmRoid2nd,
        ScDrvShareVox2nd,
        ScDrvITvoice2nd,
        ScDrvAivisSpeech2nd,
        // 1.4.01 /C/
        ScDrvDummy
    }

    /// <summary>
    /// MakeAvatorParams2 and GetEffectParams turn these members into string keys with ToString, so
    /// renaming a member changes the key callers receive, e.g. speed becomes "speed".
    /// </summary>
    public enum EnumVoiceEffect {
        volume,
        speed,
        pitch,
        alpha,
        intonation,
        shortpause,
        longpause,
        prephoneme,
        postphoneme,
        targetspeaker,
        basespeaker,
        morphrate,
        tempodynamics,
        pauselength
    }

    /// <summary>
    /// Reported through SaveAction; the base class starts at Noway.
    /// </summary>
    public enum EnumScDrvSaveAction {
        Noway,
        GuiOperation,
        ApiUse
    }

    /// <summary>
    /// One fixed speaker entry, given to the base driver as AvatorFixList; FixedCid is the only
    /// property with a public setter.
    /// </summary>
    public class ScSpeakerDefinition {

        public int PresetType { get; private set; } // based ScCharacterPresetType

        public string AvatorName { get; private set; } // 識別名
        public int FixedCid { get; set; } // ここへ変更可 20241007
        public int AvatorIndex { get; private set; } // アバター再配置なし=>CID無
        public int DisplayIndex { get; private set; }

        public string Title { get; private set; } // 表示用称号等

        /// <summary>
        /// Title becomes empty and DisplayIndex stays 0 here; only the five-argument constructor
        /// sets a display order, and every constructor leaves AvatorIndex at 0.
        /// </summary>
        public ScSpeakerDefinition(int priset, string avator, int cid) {
            PresetType = priset;
            AvatorName = avator;
            Title = "";
            FixedCid = cid;
            AvatorIndex = 0; // 使用しない
            DisplayIndex = 0; // 使用しない
        }

        public ScSpeakerDefinition(int priset, string title, string avator, int cid) {
            PresetType = priset;
            AvatorName = avator;
            Title = title;
            FixedCid = cid;
            AvatorIndex = 0; // 使用しない
            DisplayIndex = 0; // 使用しない
        }

        public ScSpeakerDefinition(int priset, string title, string avator, int cid, int dispidx) {
            PresetType = priset;
            AvatorName = avator;
            Title = title;
            FixedCid = cid;
            AvatorIndex = 0; // 使用しない
            DisplayIndex = dispidx;
        }

    }

    // 共通ドライバのインターフェース定義
    public interface IScBaseDriver {

        bool IsAlive { get; }  // STのライブ状態
        bool IsBusy { get; }   // CCSのビジー状態

        string ScDriverType { get; }      // ドライバの種類

        int BaseCid { get; }        // ベースCID

        string ScDriverName { get; }      // 共通ドライバ名
        string ScDriverVersion { get; }   // 共通ドライババージョンタグ
        string ScDriverProdName { get; } // プロダクト名
        int ScDriverTextMaxLength { get; } // 対話入力可能文字数

        EnumScDrvSaveAction SaveAction { get; } // プロダクト保存操作の種類

        /// <summary>
        /// Avators keeps alias entries and returns whole AvatorParam objects, while Avators2 drops
        /// aliases and maps CID to name only.
        /// </summary>
        Dictionary<int, AvatorParam> Avators { get; }
        Dictionary<int, string> Avators2 { get; }


        // 同期音声再生
        double Play(int cid, string talkText);
        double Play(int cid, string[] talkTexts);

        // 非同期音声再生
        void PlayAsync(int cid, string talkText);
        void PlayAsync(int cid, string[] talkTexts);

        // 音声ファイル保存
        double Save(int cid, string talkText, string filepath);
        double Save(int cid, string[] talkTexts, string filepath);

    } // interface IScBaseDriver


    /// <summary>
    /// Nothing in this class creates AvatorParams or sets IsAlive to true, so a derived driver must
    /// do both before any CID-based accessor below can succeed.
    /// </summary>
    public abstract class ScBaseDriver : IScBaseDriver {


        protected string ScDrvName = "null.Driver@who.am.i";
        protected string ScDrvVersion = "99991231/c";
        protected string ScDrvProdName = "null TTS";

        public string ScDriverType { get; } = "TTS_CONTROL";

        protected int ScDrvTextMaxLength;
        protected EnumScDrvSaveAction ScDrvSaveAction = EnumScDrvSaveAction.Noway;

        protected bool Disposed = false;

        /// <summary>
        /// Keyed by CID. ConvertAvatorIndex returns the CID unchanged, so the key here is the same
        /// number that callers pass in.
        /// </summary>
        protected Dictionary<int, AvatorParam> AvatorParams;
        protected ScSpeakerDefinition[] AvatorFixList;

        /// <summary>
        /// Reported through BaseCid; the three-argument constructor sets it, otherwise it stays 0.
        /// </summary>
        protected int ScCidBaseIndex = 0; // CID base value

        public bool IsAlive { get; protected set; } = false;
        public bool IsBusy { get; protected set; } = false;

        public int BaseCid { get => ScCidBaseIndex; } // BASE CID

        public EnumScDrvSaveAction SaveAction { get { return ScDrvSaveAction; } }

        public ScBaseDriver() { }
        public ScBaseDriver(ScSpeakerDefinition[] list) {
            AvatorFixList = list;
        }
        public ScBaseDriver(ScSpeakerDefinition[] list, int basecid, string baseurl) {
            AvatorFixList = list;
            ScCidBaseIndex = basecid;
        }

        // for DriverAPI
        protected Dictionary<string, Dictionary<string, Dictionary<string, decimal>>>
            MakeAvatorParams2(AvatorParam avatorParam, bool sw = true) {

            // With sw true (the default) the default tables are read, and with false the current
            // ones. The result has an "effect" map and an "emotion" map, each from name to value,
            // min, max and step, e.g. speed 1.0 in 0.5 to 4.0 step 0.01 gives
            // mapinfo["effect"]["speed"]["max"] = 4.0.
            var mapinfo = new Dictionary<string, Dictionary<string, Dictionary<string, decimal>>>();

            Dictionary<EnumVoiceEffect, EffectValueInfo> vep;
            Dictionary<string, EffectValueInfo> vem;

            // Both dictionaries of the chosen set must be non-null, because the loops below
            // enumerate them directly.
            if (sw == true) {
                vep = avatorParam.VoiceEffects_default;
                vem = avatorParam.VoiceEmotions_default;
            } else {
                vep = avatorParam.VoiceEffects;
                vem = avatorParam.VoiceEmotions;
            }

            // Every inner dictionary is newly built from decimal copies, so editing the returned
            // map does not change the EffectValueInfo entries.
            mapinfo["effect"] = new Dictionary<string, Dictionary<string, decimal>>();
            foreach (KeyValuePair<EnumVoiceEffect, EffectValueInfo> kv in vep) {
                mapinfo["effect"][kv.Key.ToString()] = new Dictionary<string, decimal>();
                mapinfo["effect"][kv.Key.ToString()]["value"] = kv.Value.value;
                mapinfo["effect"][kv.Key.ToString()]["min"] = kv.Value.value_min;
                mapinfo["effect"][kv.Key.ToString()]["max"] = kv.Value.value_max;
                mapinfo["effect"][kv.Key.ToString()]["step"] = kv.Value.value_step;
            }

            mapinfo["emotion"] = new Dictionary<string, Dictionary<string, decimal>>();
            foreach (KeyValuePair<string, EffectValueInfo> kv in vem) {
                mapinfo["emotion"][kv.Key] = new Dictionary<string, decimal>();
                mapinfo["emotion"][kv.Key]["value"] = kv.Value.value;
                mapinfo["emotion"][kv.Key]["min"] = kv.Value.value_min;
                mapinfo["emotion"][kv.Key]["max"] = kv.Value.value_max;
                mapinfo["emotion"][kv.Key]["step"] = kv.Value.value_step;
            }

            return mapinfo;
        }


        /// <summary>
        /// Always throws, so code after a failed check in the callers never runs; the message is
        /// prefixed with the driver name.
        /// </summary>
        protected void ThrowException(string msg) {
            throw new Exception(string.Format("{0} : {1}", this.ScDrvName, msg));
        }

        /// <summary>
        /// Validates rather than converts: the return value equals cid, and the method throws if
        /// the driver is not alive or cid has no AvatorParams entry.
        /// </summary>
        protected int ConvertAvatorIndex(int cid) {
            if (IsAlive == false) {
                ThrowException("not available");
            }
            if (this.AvatorParams.ContainsKey(cid) == false) {
                ThrowException(string.Format("invalid avator cid {0}", cid));
            }
            return cid;
        }

        public virtual void Dispose(bool sw) {
        }

        public string ScDriverName { get { return ScDrvName; } }
        public string ScDriverVersion { get { return ScDrvVersion; } }
        public string ScDriverProdName { get { return this.ScDrvProdName; } }
        public int ScDriverTextMaxLength { get { return this.ScDrvTextMaxLength; } }

        public Dictionary<int, string> Avators2 {
            get {
                if (IsAlive == false) {
                    ThrowException("not available");
                }
                // Alias entries are dropped, the rest are sorted by DisplayIndex and then by key,
                // and the result is rekeyed by FixedCid; ToDictionary throws if two remaining
                // entries share a FixedCid.
                return this.AvatorParams
                    .Where(v => !v.Value.IsAliasCode)
                    .OrderBy(v => v.Value.DisplayIndex)
                    .ThenBy(v => v.Key)
                    .ToDictionary(k => k.Value.FixedCid, v => v.Value.AvatorName);
            }
        }
        public Dictionary<int, AvatorParam> Avators {
            get {
                if (IsAlive == false) {
                    ThrowException("not available");
                }
                // Alias entries are kept, so two entries with the same FixedCid make ToDictionary
                // throw. The values are the same AvatorParam objects held in AvatorParams, so
                // changes made through them show up there.
                return this.AvatorParams
                    .OrderBy(v => v.Value.DisplayIndex).ThenBy(v => v.Key)
                    .ToDictionary(k => k.Value.FixedCid, v => v.Value);
            }
        }

        public void SetVoiceEmotion(int cid, string emotion, decimal value) {
            int idx = ConvertAvatorIndex(cid);
            // An unknown emotion is ignored without error, unlike GetVoiceEmotion, which throws.
            // Out-of-range values are clamped, e.g. with min 0 and max 2 a request of 3 stores 2
            // and a request of -1 stores 0.
            if (AvatorParams[idx].VoiceEmotions.ContainsKey(emotion)) {
                if (value < AvatorParams[idx].VoiceEmotions[emotion].value_min) {
                    AvatorParams[idx].VoiceEmotions[emotion].value = AvatorParams[idx].VoiceEmotions[emotion].value_min;
                } else if (value > AvatorParams[idx].VoiceEmotions[emotion].value_max) {
                    AvatorParams[idx].VoiceEmotions[emotion].value = AvatorParams[idx].VoiceEmotions[emotion].value_max;
                } else {
                    AvatorParams[idx].VoiceEmotions[emotion].value = value;
                }
            }
        }

        public void SetVoiceEffect(int cid, EnumVoiceEffect effect, decimal value) {
            int idx = ConvertAvatorIndex(cid);
            // Same rules as SetVoiceEmotion: an effect the avator lacks is skipped, and the value
            // is clamped to the entry's min and max.
            if (AvatorParams[idx].VoiceEffects.ContainsKey(effect)) {
                if (value < AvatorParams[idx].VoiceEffects[effect].value_min) {
                    AvatorParams[idx].VoiceEffects[effect].value = AvatorParams[idx].VoiceEffects[effect].value_min;
                } else if (value > AvatorParams[idx].VoiceEffects[effect].value_max) {
                    AvatorParams[idx].VoiceEffects[effect].value = AvatorParams[idx].VoiceEffects[effect].value_max;
                } else {
                    AvatorParams[idx].VoiceEffects[effect].value = value; // set setting value
                }
            }
        }

        public decimal GetVoiceEmotion(int cid, string emotion) {
            int idx = ConvertAvatorIndex(cid);
            // ThrowException never returns, so the lookup below runs only for an emotion that
            // exists.
            if (AvatorParams[idx].VoiceEmotions.ContainsKey(emotion) == false) {
                ThrowException("No Emotion Data");
            }
            return AvatorParams[idx].VoiceEmotions[emotion].value;
        }

        public decimal GetVoiceEffect(int cid, EnumVoiceEffect effect) {
            int idx = ConvertAvatorIndex(cid);
            // A missing effect throws here, even though SetVoiceEffect skips the same case without
            // error.
            if (AvatorParams[idx].VoiceEffects.ContainsKey(effect) == false) {
                ThrowException("No Effect Data");
            }
            return AvatorParams[idx].VoiceEffects[effect].value;
        }

        public Dictionary<string, decimal> GetEmotionParams(int cid) {
            // Reduces the current emotions to name-to-value pairs, leaving out min, max and step.
            return AvatorParams[ConvertAvatorIndex(cid)].VoiceEmotions.ToDictionary(x => x.Key, y => y.Value.value);
        }

        public Dictionary<string, decimal> GetEffectParams(int cid) {
            // Effect names come from the enum's ToString, matching the keys MakeAvatorParams2
            // uses.
            return AvatorParams[ConvertAvatorIndex(cid)].VoiceEffects.ToDictionary(x => x.Key.ToString(), y => y.Value.value);
        }

        // for SRAPI
        public Dictionary<string, Dictionary<string, Dictionary<string, decimal>>>
            GetAvatorParams2(int cid) {
            int idx = ConvertAvatorIndex(cid);
            // Reports the default tables; GetAvatorParams_current2 below passes false to report
            // the current values instead.
            return MakeAvatorParams2(AvatorParams[idx]);
        }

        public Dictionary<string, Dictionary<string, Dictionary<string, decimal>>>
            GetAvatorParams_current2(int cid) {
            int idx = ConvertAvatorIndex(cid);
            return MakeAvatorParams2(AvatorParams[idx], false);
        }


        /// <summary>
        /// The virtual members from here on do nothing in the base class: Play and Save return 0.0,
        /// and GetPlayDevs returns an empty dictionary until a derived driver overrides them.
        /// </summary>
        public virtual void SetAvator(int cid) {
        }

        public virtual void ResetVoiceEffect(int cid) {
        }

        public virtual void ResetVoiceEmotion(int cid) {
        }

        public virtual double Play(int cid, string talkText) {
            return 0.0d;
        }

        public virtual double Play(int cid, string[] talkTexts) {
            return 0.0d;
        }

        public virtual void PlayAsync(int cid, string talkText) {
        }

        public virtual void PlayAsync(int cid, string[] talkTexts) {
        }

        public virtual double Save(int cid, string talkText, string filepath) {
            return 0.0d;
        }

        public virtual double Save(int cid, string[] talkTexts, string filepath) {
            return 0.0d;
        }

        public virtual void SetPlayDev(int cid, string devName) {
        }

        public virtual void SetPlayDev(int cid, int devIdx) {
        }

        public virtual Dictionary<int, string> GetPlayDevs(int cid) {
            // A new empty dictionary on every call, so callers can change it freely.
            return new Dictionary<int, string>();
        }

    } // public abstract class ScBaseDriver

} // namespace ScDriver
