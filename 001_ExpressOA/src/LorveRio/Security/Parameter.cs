/*
 * Carries one named SQL parameter with its declared type and value, plus an invariant-culture text
 * form of the value.
 */
using System.Globalization;

namespace LorveRio.Security
{
    /// <summary>
    /// 命名参数：SQL 中写作 @名称，值为 Value；ParameterValue 为值的文本
    /// </summary>
    public class Parameter
    {
        public Parameter(string name, EbDataTypes type, object value)
        {
            ParameterName = name;
            Type = type;
            Value = value;
            // Invariant culture keeps 1.5 as "1.5" whatever the server locale; a null value gives
            // an empty string.
            ParameterValue = Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
        }

        public string ParameterName { get; }

        public EbDataTypes Type { get; }

        public object Value { get; }

        public string ParameterValue { get; set; }
    }
}
