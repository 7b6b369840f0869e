namespace ExpressOA.Common
{
    /// <summary>
    /// 检查
    /// </summary>
    public static class Check
    {
        /// <summary>
        /// 目录不存在时建立
        /// </summary>
        public static void Directory(string path)
        {
            System.IO.Directory.CreateDirectory(path);
        }
    }
}
