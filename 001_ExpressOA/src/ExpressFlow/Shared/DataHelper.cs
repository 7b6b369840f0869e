/*
 * Reads and edits a JSON object of form values, taking and returning JSON text. Every method
 * parses afresh through Parse, which turns empty, malformed or non-object input into an empty
 * object, so edits on bad input return "{}" with the change applied instead of failing.
 * JsonReplace stores values as JSON strings.
 */
using ExpressFlow.Shared.Objects;
using Newtonsoft.Json.Linq;

namespace ExpressFlow.Shared
{
    /// <summary>
    /// 表单数据（JSON 对象：键 → 值）的读写。嵌套的值以 JSON 文字保存
    /// </summary>
    public static class DataHelper
    {
        /// <summary>
        /// 解析为 JSON 对象；空或不是 JSON 对象时为空对象
        /// </summary>
        private static JObject Parse(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return new JObject();
            }
            try
            {
                // Valid JSON that is not an object, such as "[1,2]", also gives an empty object.
                return JToken.Parse(json) as JObject ?? new JObject();
            }
            catch (JsonReaderException)
            {
                return new JObject();
            }
        }

        /// <summary>
        /// 键的值（文字；对象或数组为其 JSON 文字）；没有该键时为 null
        /// </summary>
        public static string JsonGetValue(string json, string key)
        {
            // A null key is looked up as ""; a missing key yields null.
            JToken token = Parse(json)[key ?? ""];
            if (token == null || token.Type == JTokenType.Null)
            {
                return null;
            }
            // Strings come back unquoted, other values as compact JSON: 5 gives "5", {"b":1} gives
            // "{\"b\":1}".
            return token.Type == JTokenType.String ? token.Value<string>() : token.ToString(Formatting.None);
        }

        /// <summary>
        /// 去掉该键
        /// </summary>
        public static string JsonDelete(string json, string key)
        {
            JObject obj = Parse(json);
            // A missing key leaves the object unchanged.
            obj.Remove(key ?? "");
            return obj.ToString(Formatting.None);
        }

        /// <summary>
        /// 设该键的值（文字），没有该键时加上
        /// </summary>
        public static string JsonReplace(string json, string key, string value)
        {
            JObject obj = Parse(json);
            // The value is stored as a JSON string, so JSON text passed here stays quoted text; a
            // null value stores JSON null, which JsonGetValue reads back as null.
            obj[key ?? ""] = value;
            return obj.ToString(Formatting.None);
        }

        /// <summary>
        /// 签章信息（MergeExtendedData 给出的 JSON）；不是签章信息时为 null
        /// </summary>
        public static AppSignData JsonToSignInfo(string json)
        {
            JObject obj = Parse(json);
            // Sign data is recognised only by the presence of "item_id" and converted with
            // Json.NET.
            return obj.ContainsKey("item_id") ? obj.ToObject<AppSignData>() : null;
        }
    }
}
