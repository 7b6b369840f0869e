/*
 * Pairs a language with a culture string, as a plain settable holder with no behavior of its own.
 */
using System.Dynamic;
using System.Xml.Serialization;

namespace Brasator.FlowCore
{
    public class FormLanguageOptions
    {
        /// <summary>
        /// 语言
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// 字符
        /// </summary>
        public string Culture { get; set; }
    }
}
