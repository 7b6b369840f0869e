namespace ExpressOA
{
    /// <summary>
    /// 表单设计器的常量
    /// </summary>
    public static partial class AppConst
    {
        /// <summary>
        /// 授权码的键（会话中的 KEY 等于它时设计器更新授权）
        /// </summary>
        public const string KEY_AUTH_CODE = "auth_code";

        /// <summary>
        /// 授权到期时间的键（系统参数，Unix 时间或日期）
        /// </summary>
        public const string KEY_AUTH_EXPIRED = "auth_expired";

        /// <summary>
        /// 表单内容的标记：HTML 中包住表单的元素的 class，Word 中表单表格的标题
        /// </summary>
        public const string EXPRESSFORM_HTML_TAG = "expressform";

        /// <summary>
        /// 导出图片的扩展名
        /// </summary>
        public const string DEFAULT_JPG_FORMAT = ".jpg";
        public const string DEFAULT_PNG_FORMAT = ".png";

        /// <summary>
        /// 表单的语言
        /// </summary>
        public const string ZH_CN = "zh-CN";
        public const string EN_US = "en-US";
        public const string EN = "en";
        public const string ZH = "zh";
    }
}
