/*
 * Holds the per-avator voice settings: names and indexes, flags for alias codes and CIDs outside
 * the CID list, and two pairs of tables. Each pair has a current and a default table, one for
 * effects and one for emotions, and every entry is an EffectValueInfo with a value, its min, max
 * and step.
 */
using System.Collections.Generic;
using System.Security.Cryptography;


namespace ScDriver {
    public class AvatorParam {

        public string AvatorName = "";
        public string AvatorName2 = "";
        public int AvatorIndex;
        public int DisplayIndex;
        public int FixedCid;
        public bool IsAliasCode; // 重複によるエイリアスコードかどうか
        public bool IsOutsideCidList; // CIDリスト外の不正CIDかどうか

        public Dictionary<EnumVoiceEffect, EffectValueInfo> VoiceEffects; // 最終設定エフェクト値
        public Dictionary<EnumVoiceEffect, EffectValueInfo> VoiceEffects_default; // デフォルトエフェクト値
        public Dictionary<string, EffectValueInfo> VoiceEmotions;
        public Dictionary<string, EffectValueInfo> VoiceEmotions_default;

    } // class AvatorParam


    /// <summary>
    /// A single adjustable parameter. SetVoiceEffect and SetVoiceEmotion clamp writes into the
    /// range from value_min to value_max, and MakeAvatorParams2 copies value_step out unchanged.
    /// </summary>
    public class EffectValueInfo {
        public decimal value;
        public decimal value_min;
        public decimal value_max;
        public decimal value_step;

        public EffectValueInfo(decimal val, decimal min, decimal max, decimal step) {
            value = val;
            value_min = min;
            value_max = max;
            value_step = step;
        }
    } // class EffectValueInfo


} // namespace ScDriver
