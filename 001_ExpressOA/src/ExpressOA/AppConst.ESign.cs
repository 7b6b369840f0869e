using System.Globalization;
using Brasator.FlowCore.Office;

namespace ExpressOA
{
    /// <summary>
    /// 电子签章、上传与设置页面的常量
    /// </summary>
    public static partial class AppConst
    {
        public const string MIME_PNG = "image/png";
        public const string MIME_JPEG = "image/jpeg";

        /// <summary>
        /// 请求头：设备类型（native = 手机应用，eink = 墨水屏）
        /// </summary>
        public const string REQUEST_DEVICE_TYPE = "X-Device-Type";

        /// <summary>
        /// 请求头：签章的序列号（签章板每次签章给出）
        /// </summary>
        public const string REQUEST_SERIAL_NUMBER = "X-Serial-Number";

        public const string REQUEST_USER_AGENT = "User-Agent";

        /// <summary>
        /// 功能模块：电子签章
        /// </summary>
        public const string MODULE_ESIGN = "esign";

        /// <summary>
        /// 系统参数：本站的地址（公开表单设置页面记下）
        /// </summary>
        public const string KEY_ACTIVATED_URL = "activated_url";

        /// <summary>
        /// 当前的语言
        /// </summary>
        public static string CURRENT_CULTURE => CultureInfo.CurrentUICulture.Name;

        /// <summary>
        /// 选项（JSON）中的名称键
        /// </summary>
        public const string DEPT_NAME = "dept_name";
        public const string FORM_NAME = "form_name";

        /// <summary>
        /// 公开表单链接的参数
        /// </summary>
        public const string FORM_RANDOM = "forms_random";
        public const string OPEN_USER_ID = "open_user_id";

        /// <summary>
        /// 公开表单的验证方式：密码
        /// </summary>
        public const string VERIFY_PASSWORD = "password";

        public const string SD_CURRENT_DATA_UPDATE_IS_COMPLETE = "current_data_update_is_complete";

        public const string APP_VERSION = "10";

        /// <summary>
        /// 没有内容（空的签章）时的回答
        /// </summary>
        public const string PAGE_NONE_CONTENT = "<div id=\"jsNoneContent\"></div>";

        /// <summary>
        /// 待办列表页面
        /// </summary>
        public const string FORM_LIST_PAGE = "/flow/list/index";

        /// <summary>
        /// 签章预览图片的路径（附件存储的 temp/reply 目录；文件名换成预览编号后使用）
        /// </summary>
        public static string REPLY_PAGE_IMAGE => Path.Combine(Directory.CreateDirectory(OfficeStorage.GetTempPath("reply")).FullName, "reply_page.png");

        /// <summary>
        /// 文件存储中签章图片的目录
        /// </summary>
        public const string APP_ESIGN = "esign";

        /// <summary>
        /// 表单设计中的正文模板
        /// </summary>
        public const string EXPRESSFORM_BODY = "expressform_body";

        /// <summary>
        /// 签章说明：{0} 签章人的身份，{1} 控件
        /// </summary>
        public const string ESIGN_SIGN_REMARK_FORMAT = "{0}: {1}";

        public const string CLOUD_DRIVE = "cloud_drive";

        /// <summary>
        /// 已安装的应用模块（本系统没有云盘等模块）
        /// </summary>
        public static readonly List<string> APP_MANAGEMENT = new List<string>();
    }
}
