namespace ExpressOA.Code
{
    /// <summary>
    /// 表单选项与文件类型的取值
    /// </summary>
    public static class favourite
    {
        /// <summary>
        /// 文件（附件）类型
        /// </summary>
        public const string FavouriteTypeFile = "file";

        /// <summary>
        /// 复选框选中时提交的值
        /// </summary>
        public const string FavouriteValueYes = "true";
    }
}
