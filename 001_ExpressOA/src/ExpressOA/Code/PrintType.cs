namespace ExpressOA.Code
{
    /// <summary>
    /// 打印方式
    /// </summary>
    public enum PrintType
    {
        /// <summary>
        /// 本机（浏览器）打印
        /// </summary>
        Native = 0
    }
}
