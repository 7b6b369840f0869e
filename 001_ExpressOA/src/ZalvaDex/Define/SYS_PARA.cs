namespace ZalvaDex.Define
{
    /// <summary>
    /// 附件与列表的系统参数
    /// </summary>
    public static class SYS_PARA
    {
        /// <summary>
        /// 附件大小上限（MB），与上传页的请求上限 20 MB 相同
        /// </summary>
        public static string AttachSize => "20";

        /// <summary>
        /// 上传临时目录（相对网站根目录）
        /// </summary>
        public static string UPLOAD_PATH_TEMP => "upload/temp/";

        /// <summary>
        /// 上传目录（相对网站根目录，网站可直接访问）
        /// </summary>
        public static string UPLOAD_PATH => "upload/";

        /// <summary>
        /// 上传目录下，文章编辑器图片的子目录
        /// </summary>
        public static string NEWS => "news";

        /// <summary>
        /// 列表每页条数（与各列表页的 YuiConfig.PageSize 相同）
        /// </summary>
        public static long SHOW_NUMBER_PER_PAGE => ExpressOA.Models.YuiConfig.PageSize;

        /// <summary>
        /// 对象存储的 bucket（设置 CloudStorage:AmazonS3:BucketName）
        /// </summary>
        public static string OSS_BUCKET => new Brasator.FlowCore.AmazonS3().BucketName;
    }
}
