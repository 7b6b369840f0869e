/*
 * Parses with int.TryParse, so null, blank, "1.5" and numbers beyond int range all become 0.
 */
namespace ExpressOA.Code
{
    /// <summary>
    /// 字符串转换扩展
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// 转为整数；空或非数字为 0
        /// </summary>
        public static int ToInt32(this string value)
        {
            return int.TryParse(value, out int result) ? result : 0;
        }
    }
}
