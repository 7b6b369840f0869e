namespace ExpressOA.Base
{
    /// <summary>
    /// 编码选项
    /// </summary>
    public static class EncoderOptions
    {
        /// <summary>
        /// URL 编码
        /// </summary>
        public static string UrlEncode(string strText)
        {
            return Uri.EscapeDataString(strText ?? "");
        }
    }
}
