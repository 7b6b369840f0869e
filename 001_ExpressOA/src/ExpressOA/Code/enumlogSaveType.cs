namespace ExpressOA.Code
{
    /// <summary>
    /// 错误日志的记录方式
    /// </summary>
    public enum enumlogSaveType
    {
        /// <summary>
        /// 记入系统日志
        /// </summary>
        Internal_posting
    }
}
