/*
 * Maps the current UI culture to a LanType and lists one culture name per language.
 */
using System.Globalization;

namespace Brasator.FlowCore
{
    /// <summary>
    /// 流程的界面语言：按当前界面文化（zh-TW/zh-HK 繁体，其余 zh 简体，其他英文）
    /// </summary>
    public static class WFVariable
    {
        /// <summary>
        /// Evaluated on every read: "zh-HK" gives 繁体, "zh-CN" or "zh-SG" gives 简体 through the
        /// two-letter "zh", and "en-GB" or "fr-FR" gives 英文.
        /// </summary>
        public static LanType lanType => CultureInfo.CurrentUICulture.Name is "zh-TW" or "zh-HK" or "zh-MO" or "zh-Hant" ? LanType.繁体
            : CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "zh" ? LanType.简体 : LanType.英文;
    }

    /// <summary>
    /// 界面语言
    /// </summary>
    public enum LanType
    {
        繁体,
        简体,
        英文
    }

    /// <summary>
    /// 语言的文化名
    /// </summary>
    public static class Language
    {
        public const string Cht = "zh-TW";
        public const string Chs = "zh-CN";
        public const string Eng = "en-US";
    }
}
