namespace ExpressOA.Code
{
    /// <summary>
    /// 上传的常量
    /// </summary>
    public static class _Consts
    {
        /// <summary>
        /// 上传失败时结果的开头
        /// </summary>
        public const string Error = "Error: ";
    }
}
