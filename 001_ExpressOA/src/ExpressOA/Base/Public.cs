namespace ExpressOA.Base
{
    /// <summary>
    /// 公用方法
    /// </summary>
    public static class Public
    {
        /// <summary>
        /// 新的 GUID（32 位，不带分隔符），可作临时上传编号
        /// </summary>
        public static string CreateGuid()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// 文件地址的域名：文件由本站提供，为空
        /// </summary>
        public static string GetFileDomain()
        {
            return "";
        }
    }
}
