/*
 * Converts any value through its string form, where null gives ""; so null, "", "abc" and "2.5"
 * all give 0, while "42" gives 42.
 */
namespace ExpressOA.Code
{
    /// <summary>
    /// 对象转换扩展
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// 转为整数；null、空或非数字为 0
        /// </summary>
        public static int ObjToInt(this object value)
        {
            return int.TryParse(Convert.ToString(value), out int result) ? result : 0;
        }
    }
}
