namespace ExpressOA.Common
{
    /// <summary>
    /// 布尔值
    /// </summary>
    public static class MyBoolean
    {
        /// <summary>
        /// "1" 或 "true" 为真，其他为假
        /// </summary>
        public static bool ConvertZeroOrOne(string value)
        {
            value = (value ?? "").Trim();
            return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
