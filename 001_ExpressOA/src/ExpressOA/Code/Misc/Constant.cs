namespace ExpressOA.Code.Misc
{
    /// <summary>
    /// 文章模块常量
    /// </summary>
    public static class Constant
    {
        /// <summary>
        /// 文章模块的事件编号（日志类型）
        /// </summary>
        public static int intEventCms = 7005;

        /// <summary>
        /// 事件日志来源
        /// </summary>
        public static string strEventLog = "ExpressOA";

        /// <summary>
        /// 文章附件的文件组（org_attachment.attach_type）
        /// </summary>
        public static string strFileGroupCmsPost = "cms";

        /// <summary>
        /// 只有指定群组成员可发布的对象
        /// </summary>
        public static string strCmsTableId = "-1";

        /// <summary>
        /// 全部人员（发布对象不限）
        /// </summary>
        public static string strCmsTableAll = "";
    }
}
