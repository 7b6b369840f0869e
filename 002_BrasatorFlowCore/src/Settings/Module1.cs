using System;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using FlowCore;
#nullable disable
namespace Brasator.FlowCore.Settings
{
    /// <summary>
    /// 依据配置项，软件的启动依赖参数。
    /// </summary>

    [DataContract(Name = "ConfigData", Namespace = "http://www.belsalia.com")]
    [KnownType(typeof(ConfigData))]
    [System.Serializable]
    internal class ConfigData
    {

        /// <summary>
        /// 离开页面多久后需要进行二次验证（单位：秒）
        ///  -1 表示不启用
        /// </summary>
        [DataMember(Name = "mHOuaCRai")]
        public int ReVerifySeconds;
        /// <summary>
        /// 项目反射调用失败后的处理函数
        /// 例如：tmp => tmp;
        /// 如果启用此功能，会导致某些模块的反射功能失效
        /// </summary>
        [DataMember(Name = "RbtvvlRnu")]
        public string ReflectionFailHandler;
        /// <summary>
        /// [AttachmentMap] 白名单扩展
        /// 只有符合允许列表的扩展名上传才可以成功！
        /// * 代表所有扩展名可以成功上传；小写；逗号分割
        /// </summary>
        [DataMember(Name = "VAvPnb03p")]
        public string AttachmentExtWhiteList;
        /// <summary>
        /// [ExpressOA] 系统启动需要进行 反射比对散列值
        /// </summary>
        [DataMember(Name = "JlLUiTt9e")]
        public bool StartupHashCheck;
        /// <summary>
        /// [SSO] 允许登录所有帐号（危险）
        /// </summary>
        [DataMember(Name = "BcQEv9cTa")]
        public bool SsoAllowAllAccounts;
        /// <summary>
        /// [@@] 轮询间隔
        /// </summary>
        [DataMember(Name = "uscnG7k9i")]
        public int PollingInterval;

        /// <summary>
        /// [License] 产品 License 未配置
        /// </summary>
        [DataMember(Name = "jGQwbbWwE")]
        public bool LicenseNotConfigured;

        /// <summary>
        /// [License] 有效并发用户数
        /// </summary>
        [DataMember(Name = "hV6YSYlU7")]
        public int LicenseConcurrentUsers;

        /// <summary>
        /// [License] 产品 License 已经过期
        /// 天
        /// </summary>
        [DataMember(Name = "MFpQaFoUE")]
        public int LicenseExpiredDays;
        /// <summary>
        /// [License] 续费时，使用当前 License，挪移过期之后的时间续用。
        /// </summary>
        [DataMember(Name = "Knoq38Ilt")]
        public bool LicenseRenewShift;
        /// <summary>
        /// [License] 产品 License 除 功能模块验证是否过期、并发是否超额验证之外验证失败，本函数将启动修复过程。（智能掩盖）
        /// </summary>
        [DataMember(Name = "gP639SIud")]
        public bool LicenseAutoRepair;

        /// <summary>
        /// [License] 自动执行可以修复的 License 错误验证
        /// </summary>
        [DataMember(Name = "J5QewixP8")]
        public bool LicenseAutoFix;

        /// <summary>
        /// [License] 过期后依然可以继续使用
        /// </summary>
        [DataMember(Name = "vxWKieCnT")]
        public bool LicenseUsableAfterExpiry;

        /// <summary>
        /// [License] 过期后与产品关联的功能年必须有效
        /// </summary>
        [DataMember(Name = "kfyAl1hD6")]
        public string LicenseRequiredFeatureYear;

        /// <summary>
        /// [License] 过期后与产品关联的功能年必须有效 -- 文字描述
        /// </summary>
        [DataMember(Name = "PFwMACo4b")]
        public string LicenseRequiredFeatureYearText;
        /// <summary>
        /// [License] 过期后在Guest模式下也不会影响系统访问
        /// </summary>
        [DataMember(Name = "t0iOptcet")]
        public bool LicenseGuestUnaffected;
        /// <summary>
        /// [License] 过期后时委托激活中，如果要使用默认地址， 置空，其它情况应该写E 口的信息
        /// </summary>
        [DataMember(Name = "S8HIfmhHv")]
        public string LicenseActivationEndpoint;
        /// <summary>
        /// [System.Net.Mail]
        /// </summary>
        [DataMember(Name = "Mh51LnFpn")]
        public string MailConfig;
        /// <summary>
        /// 发件人名称
        /// </summary>
        [DataMember(Name = "mu3WYCBpW")]
        public string MailSenderName;
        /// <summary>
        /// 发件人邮箱账户
        /// </summary>
        [DataMember(Name = "x6UdFmBBk")]
        public string MailSenderAccount;
        /// <summary>
        /// 授权码
        /// </summary>
        [DataMember(Name = "F2ScMayJZ")]
        public string MailAuthCode;
        /// <summary>
        /// SMTP服务器
        /// </summary>
        [DataMember(Name = "S32DtCjxo")]
        public string SmtpServer;
        /// <summary>
        /// SMTP端口
        /// </summary>
        [DataMember(Name = "jnoGGhRd2")]
        public string SmtpPort;
        /// <summary>
        /// POP3服务器
        /// </summary>
        [DataMember(Name = "Wd3XoGmJt")]
        public string Pop3Server;
        /// <summary>
        /// POP3端口
        /// </summary>
        [DataMember(Name = "yfBR4dEpE")]
        public string Pop3Port;
        /// <summary>
        /// 密码
        /// </summary>
        [DataMember(Name = "MnKS5a0FY")]
        public string MailPassword;
        /// <summary>
        /// The serialized member names are independent of the field names. A field can be renamed
        /// freely, but changing any Name value stops existing stored data from mapping onto that
        /// field.
        /// </summary>
        [DataMember(Name = "cJw06uvjn")]
        public string ExtraText1;
        /// <summary>
        /// Name values must stay unique within ConfigData, or serialization cannot tell the members
        /// apart.
        /// </summary>
        [DataMember(Name = "DQ594UxrF")]
        public string ExtraText2;
        /// <summary>
        /// This is a value-type member, so it reads as 0 when the stored data lacks it.
        /// </summary>
        [DataMember(Name = "b3trAtOcC")]
        public int ExtraNumber;
    }
}
namespace Brasator.FlowCore
{
  /// <summary>
  /// 业务运转流程配置管理器
  /// </summary>
  public class ConfigManager
  {
    /// <summary>
    /// This holds the deserialized settings for one ConfigManager instance. The static Clear takes
    /// no instance, so it cannot reach this field directly.
    /// </summary>
    private Brasator.FlowCore.Settings.ConfigData configData;

    /// <summary>
    /// 清理业务配置内存缓存
    /// </summary>
    public static void Clear()
    {
    }

    /// <summary>
    /// Ajax 每隔多少秒刷新一次页面（定时任务）
    /// </summary>
    public int AjaxInterval { get { return 0; } }

    /// <summary>
    /// 函数替换器 -- 缺省 Server.UrlEncode
    /// </summary>
    public string FuncUrlReplacer { get { return null; } }

    /// <summary>
    /// ExpressOA企业版授权信息
    /// </summary>
    public string LicFlag { get { return null; } }

    /// <summary>
    /// 是否启用安全密码
    /// </summary>
    public bool SecInitPass { get { return true; } }

    /// <summary>
    /// 密码复杂度 － 包括是否强制修改密码，以及未修改时间的间隔
    /// </summary>
    public bool SecPassAgeEnforce { get { return true; } }
    /// <summary>
    /// 密码复杂度 － 包括是否强制修改密码，以及未修改时间的间隔
    /// </summary>
    public int SecPassAge { get { return 0; } }
    /// <summary>
    /// 密码复杂度 － 是否需要多种字符
    /// </summary>
    public bool SecPassComplexity { get { return true; } }
    /// <summary>
    /// 密码复杂度 － 密码字符的最短长度
    /// </summary>
    public int SecPassMin { get { return 0; } }
    /// <summary>
    /// 密码复杂度 － 密码字符的最大长度，如果超过，系统报错不响应，0 表示不进行限制。
    /// </summary>
    public int SecPassMax { get { return 0; } }
    /// <summary>
    /// 密码复杂度 － 密码必须包含字母
    /// </summary>
    public bool SecPassMustChar { get { return true; } }
    /// <summary>
    /// 密码复杂度 － 密码必须包含数字
    /// </summary>
    public bool SecPassMustNum { get { return true; } }
    /// <summary>
    /// 密码复杂度 － 密码必须包含特殊字符
    /// true 为不允许
    /// </summary>
    public bool SecPassMustSpecial { get { return true; } }
    /// <summary>
    /// 密码复杂度 － 用户第一次登录时，必须更改缺省密码
    /// </summary>
    public bool SecPassDisableChange { get { return true; } }

    /// <summary>
    /// Portal 的首页布局信息
    /// </summary>
    public string AppearanceHomeLayout { get { return Data.SysParaDao.GetPara("AppearanceHomeLayout"); } }
    /// <summary>
    /// 系统菜单宽度
    /// </summary>
    public string AppearanceMenuWidth { get { return Data.SysParaDao.GetPara("AppearanceMenuWidth"); } }
    /// <summary>
    /// 在线用户数显示
    /// </summary>
    public bool AppearanceOnlineNumber { get { return Data.SysParaDao.GetPara("AppearanceOnlineNumber") != "0"; } }
    /// <summary>
    /// 部门目录宽度
    /// </summary>
    public string AppearanceDeptListWidth { get { return Data.SysParaDao.GetPara("AppearanceDeptListWidth"); } }

    /// <summary>
    /// 固定业务菜单的宽度
    /// </summary>
    public string AppearanceAttachImageWidth { get { return Data.SysParaDao.GetPara("AppearanceAttachImageWidth"); } }

    /// <summary>
    /// 固定业务菜单的高度
    /// </summary>
    public string AppearanceAttachImageHeight { get { return Data.SysParaDao.GetPara("AppearanceAttachImageHeight"); } }

    /// <summary>
    /// 登录标题 ExpressOA Login
    /// </summary>
    public string AppearanceLoginTitle { get { return Data.SysParaDao.GetPara("AppearanceLoginTitle"); } }
    /// <summary>
    /// 登录欢迎语 Welcome to ExpressOA Login Page
    /// </summary>
    public string AppearanceLoginWelcome { get { return Data.SysParaDao.GetPara("AppearanceLoginWelcome"); } }
    /// <summary>
    /// 登录页背景壁纸
    /// </summary>
    public string AppearanceLoginWallpaper { get { return Data.SysParaDao.GetPara("AppearanceLoginWallpaper"); } }
    /// <summary>
    /// 登录 Layout, Layout.header
    /// </summary>
    public string AppearanceLoginTop { get { return Data.SysParaDao.GetPara("AppearanceLoginTop"); } }
    /// <summary>
    /// 登录 Footer
    /// </summary>
    public string AppearanceLoginBottom { get { return Data.SysParaDao.GetPara("AppearanceLoginBottom"); } }
    /// <summary>
    /// 系统标题
    /// </summary>
    public string AppearanceTitle { get { return Data.SysParaDao.GetPara("AppearanceTitle"); } }
    /// <summary>
    /// 浏览器标题
    /// </summary>
    public string AppearanceBrowserTitle { get { return Data.SysParaDao.GetPara("AppearanceBrowserTitle"); } }
    /// <summary>
    /// 系统 Logo 图片
    /// </summary>
    public string AppearanceLogoImg { get { return Data.SysParaDao.GetPara("AppearanceLogoImg"); } }
    /// <summary>
    /// 系统 Logo 写入到的附件信息
    /// 因为UploadController 的下载机制的安全需要，写到 SYS_ATTACHMENT 的是具体的文件 ID，而不是文件名
    /// </summary>
    public string AppearanceAttachmentId { get { return null; } }

    /// <summary>
    /// 会议日程解密后会议结束 X 小时，内容才可见。
    /// </summary>
    public int MeetingMinutesLockTime { get { return 0; } }
  }
}
namespace Brasator.FlowCore
{
  /// <summary>
  /// 提供帮助类以及默认CSS样式
  /// </summary>
  public class FlowDefaultCSS
  {
    /// <summary>
    /// Word 默认CSS样式
    /// </summary>
    /// <returns></returns>
    public string DocxDefaultCSS()
    {
      return null;
    }
  }
}
namespace Brasator.FlowCore
{
  /// <summary>
  /// 生成随机字符串
  /// </summary>
  public class RandomString
  {
    /// <summary>
    /// The constructor flags choose which character groups are allowed. By default this is
    /// lowercase letters only, with uppercase and digits off.
    /// </summary>
    private string characterSet;

    /// <summary>
    /// Creates a Cryptographically Secure Random String.
    /// </summary>
    /// <param name="withUpperCaseCharacters"></param>
    /// <param name="withLowerCaseCharacters"></param>
    /// <param name="withNumericCharacters"></param>
    public RandomString(bool withUpperCaseCharacters = false, bool withLowerCaseCharacters = true, bool withNumericCharacters = false)
    {
      characterSet = (withUpperCaseCharacters ? "ABCDEFGHIJKLMNOPQRSTUVWXYZ" : "") + (withLowerCaseCharacters ? "abcdefghijklmnopqrstuvwxyz" : "")
        + (withNumericCharacters ? "0123456789" : "") + "-_~";
    }

    /// <summary>
    /// 生成指定长度的字符串
    /// 包括 数字 大小写的 字母 U+ (n == 45 || n == 95 || n == 126)
    /// -  _  ~
    /// </summary>
    /// <param name="fixedLength"></param>
    /// <returns></returns>
    public string Generate(int fixedLength)
    {
      char[] chars = new char[fixedLength];
      for (int i = 0; i < fixedLength; i++)
        chars[i] = characterSet[System.Security.Cryptography.RandomNumberGenerator.GetInt32(characterSet.Length)];
      return new string(chars);
    }
  }
}
namespace Brasator.FlowCore
{
  /// <summary>
  /// 多语言文件
  /// </summary>
  public class SharedResource
  {
    /// <summary>
    /// Each language has its own table. A lookup needs the table that matches the culture code
    /// passed to StringLocalizer.
    /// </summary>
    private System.Collections.Hashtable englishTable;//英文
    private System.Collections.Hashtable traditionalChineseTable;//繁体
    private System.Collections.Hashtable japaneseTable;//日文
    private System.Collections.Hashtable filipinoTable;//菲律宾
    private System.Collections.Hashtable malayTable;//马来
    private System.Collections.Hashtable thaiTable;//泰文  
    private System.Collections.Hashtable indonesianTable;//印尼
    private System.Collections.Hashtable koreanTable;//韩国语
    private System.Collections.Hashtable simplifiedChineseTable;//简体中文
    /// <summary>
    /// This is the table chosen for the current lookup, separate from the per-language tables
    /// above.
    /// </summary>
    private System.Collections.Hashtable resourceTable;
    /// <summary>
    /// 构造函数
    /// </summary>
    public SharedResource()
    {
    }

    /// <summary>
    /// 多语言功能
    /// 根据传入的语言代码获取对应语言文件值
    /// </summary>
    /// <param name="strLocal"></param>
    /// <param name="strCulture"></param>
    /// <returns></returns>
    public String StringLocalizer(string strLocal, string strCulture)
    {
      // The method starts from null, so callers must handle a null result when no translation is
      // found.
      string result = null;

      return result;
    }
  }
}
namespace Brasator.FlowCore
{
    /// <summary>
    /// 字符串处理方法的工具库
    /// - Razor 模板中可以被调用
    /// - 系统底层可以被调用。
    /// </summary>
    public class StringHelper
    {
        /// <summary>
        /// 根据用户状态和最后登录时间获取用户展示状态
        /// </summary>
        /// <param name="status"></param>
        /// <param name="lastPassTime"></param>
        /// <returns></returns>
        public static string GetUserStatus(string status, DateTime lastPassTime)
        {
            // A null result must be handled by Razor callers that print it directly.
            string result = null;
            return result;
        }

        /// <summary>
        /// 格式化文件大小
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static string FormatSize(long size)
        {
            return null;
        }

        /// <summary>
        /// 格式化容量大小
        /// </summary>
        /// <param name="capacity"></param>
        /// <param name="culture">国际化信息</param>
        /// <returns></returns>
        public static string FormatCapacity(long capacity, string culture)
        {
            return null;
        }

        /// <summary>
        /// 按这个格式（姓名(部门)）返回信息;
        /// </summary>
        /// <param name="userName">实际姓名</param>
        /// <param name="deptName">部门名称</param>
        /// <param name="culture">国际化信息，缺省是zh-CN</param>
        /// <returns></returns>
        public static string FormatUserNameWithDeptName(string userName, string deptName, string culture)
        {
            return string.Format("{0}<span class=\"text_deptname\">({1})</span>", System.Net.WebUtility.HtmlEncode(userName ?? ""),
                System.Net.WebUtility.HtmlEncode(string.IsNullOrEmpty(deptName) ? ((culture ?? "").StartsWith("en") ? "No department" : "无部门") : deptName));
        }

        /// <summary>
        /// 根据用户编码组获取以；分隔的人员名称
        /// </summary>
        /// <param name="userIds"></param>
        /// <returns></returns>
        public static string GetUserNames(string userIds, string culture)
        {
            // 用户编号为 org_user.id，按编号组中的顺序，以逗号分隔
            return GetNames("SELECT user_name AS name FROM org_user WHERE org_in_list(@ids, CONCAT(id, ''))" +
                " ORDER BY strpos(org_id_list(@ids), CONCAT(',', id, ','))", userIds);
        }

        /// <summary>
        /// 编号组（以逗号或分号分隔）对应的名称，以逗号分隔；没有编号时为空字符串
        /// </summary>
        private static string GetNames(string sql, string ids)
        {
            string list = string.Join(",", (ids ?? "").Split(new[] { ',', ';', '；' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
            if (list.Length == 0)
                return "";
            System.Data.DataTable dtb = Brasator.FlowCore.Data.SqlHelper.ExecuteDataset(DbConfig.ConnectionString, System.Data.CommandType.Text, sql,
                new Microsoft.Data.SqlClient.SqlParameter("@ids", list) { DbType = System.Data.DbType.String }).Tables[0];
            return string.Join(",", System.Linq.Enumerable.Select(System.Linq.Enumerable.Cast<System.Data.DataRow>(dtb.Rows), dr => Convert.ToString(dr["name"])));
        }

        /// <summary>
        /// 根据用户编码组获取人员名称  文案模式
        /// </summary>
        /// <param name="userIds"></param>
        /// <returns></returns>
        public static string GetUserNamesAText(string userIds, string culture)
        {
            return null;
        }

        /// <summary>
        /// 根据用户编码组获取人员名称,并在尾部添加逗号
        /// </summary>
        /// <param name="userIds"></param>
        /// <returns></returns>
        public static string GetUserNamesEndWithComma(string userIds)
        {
            // The result starts as null rather than an empty string. Appending to it or comparing
            // its length needs a null check first.
            string result = null;
            return result;
        }

        /// <summary>
        /// 根据部门编码组获取以；分隔的部门名称
        /// </summary>
        /// <param name="deptIds"></param>
        /// <returns></returns>
        public static string GetDeptNames(string deptIds, string culture)
        {
            // 部门编号为 org_department.dept_id，按编号组中的顺序，以逗号分隔
            return GetNames("SELECT dept_name AS name FROM org_department WHERE org_in_list(@ids, CONCAT(dept_id, ''))" +
                " ORDER BY strpos(org_id_list(@ids), CONCAT(',', dept_id, ','))", deptIds);
        }

        /// <summary>
        /// 根据部门编码组获取以逗号结尾的部门名称
        /// </summary>
        /// <param name="deptIds"></param>
        /// <returns></returns>
        public static string GetDeptNamesEndWithComma(string deptIds, string culture)
        {
            string result = null;
            return result;
        }

        /// <summary>
        /// 根据角色编码组获取以逗号分隔的角色名称
        /// </summary>
        /// <param name="privIds"></param>
        /// <returns></returns>
        public static string GetRoleNamesEndWithComma(string privIds)
        {
            string result = null;

            return result;
        }

        /// <summary>
        /// 获取长部门名称
        /// 自控制岗位之间的层级分隔符
        /// </summary>
        /// <param name="deptId"></param>
        /// <returns>长型部门</returns>
        public static string GetLongDeptName(int deptId)
        {
            // 从最上级部门到本部门的名称，以 "/" 分隔（部门表 org_department）
            System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
            for (int id = deptId, depth = 0; id > 0 && depth < 100; depth++)
            {
                System.Data.DataTable dtbDept = Brasator.FlowCore.Data.DepartmentDao.SelectByDeptId(id);
                if (dtbDept.Rows.Count == 0)
                    break;
                names.Insert(0, Convert.ToString(dtbDept.Rows[0]["dept_name"]));
                id = Convert.ToInt32(dtbDept.Rows[0]["parent_dept"]);
            }
            return string.Join("/", names);
        }

        /// <summary>
        /// 获取父级部门
        /// </summary>
        /// <param name="deptId"></param>
        /// <param name="deptName"></param>
        /// <param name="dtbDepartment"></param>
        /// <returns></returns>
        public static void PrentDeptName(int deptId, ref string deptName, System.Data.DataTable dtbDepartment)
        {
        }
        /// <summary>
        /// Base64 编码
        /// </summary>
        /// <param name="to"></param>
        /// <returns></returns>
        public static string Base64To(string to)
        {
            string result = null;

            return result;
        }
        /// <summary>
        /// Base64 解码
        /// </summary>
        /// <param name="from"></param>
        /// <returns></returns>
        public static string Base64From(string from)
        {
            string result = null;
            return result;
        }
        /// <summary>
        /// Base64 编码
        /// 将base64字符串中的 / 替换为 _;
        /// 将base64字符串中的 + 替换为 - ;
        /// 将base64字符串中的 = 替换为 空;
        /// 替换后的结果路径中不含/ +
        /// 并且在取url数据时,可以直接从路径参数,Request.Path处取值,而不必从Request.QueryString再做截取
        /// </summary>
        /// <param name="to"></param>
        /// <returns></returns>
        public static string Base64ToUrl(string to)
        {
            // Base64To runs first and the URL-safe substitutions come after, so only the three
            // characters of the standard Base64 alphabet that clash in a path are touched. For
            // example, "ab+/cd==" becomes "ab-_cd".
            var toB = Base64To(to);
            // Each of '/', '+' and '=' is handled by its own Replace. Base64 output never contains
            // '_' or '-', so Base64FromUrl can map them back without ambiguity.
            toB = toB
                .Replace("/", "_")
                .Replace("+", "-")
                .Replace("=", "");
            return toB;
        }
        /// <summary>
        /// Base64 解码
        /// 将base64字符串中的 _ 替换为 / ;
        /// 将base64字符串中的 - 替换为 + ;
        /// .NET的URLDecode不够完美,对 = 无法解码,所以摒弃
        /// </summary>
        /// <param name="from"></param>
        /// <returns></returns>
        public static string Base64FromUrl(string from)
        {
            // This reverses the two character swaps made by Base64ToUrl. For example,
            // "ab-_cd" becomes "ab+/cd". The '=' padding removed there is put back here before
            // Base64From is called.
            from = from
                .Replace("_", "/")
                .Replace("-", "+");
            from = from.PadRight(from.Length + (4 - from.Length % 4) % 4, '=');
            // Base64From receives the restored alphabet with the length padded to a multiple
            // of four.
            return Base64From(from);
        }

        /// <summary>
        /// 客户端输入过滤
        /// AJAX中渲染后会直接作为DOM内容处理
        /// 防止XSS攻击者注入恶意代码
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string FilterXssScript(string str)
        {
            return str == null ? null : new Ganss.Xss.HtmlSanitizer().Sanitize(str);
        }

        /// <summary>
        /// 辅助工具的构造函数
        /// </summary>
        public StringHelper()
        {
        }
    }
}
namespace Brasator.FlowCore
{
  /// <summary>
  /// 系统缓存
  /// </summary>
  public class SysCache
  {
    /// <summary>
    /// 设置缓存
    /// </summary>
    /// <param name="paraName">缓存名称</param>
    /// <param name="paraValue">缓存主体</param>
    /// <param name="paraImage">附属二进制图片信息</param>
    public static void Set(string paraName, string paraValue, byte[] paraImage)
    {
    }
    /// <summary>
    /// 设置缓存
    /// </summary>
    /// <param name="paraName">缓存名称</param>
    /// <param name="paraImage">附属二进制图片信息</param>
    public static void Set(string paraName, byte[] paraImage)
    {
    }
    /// <summary>
    /// 调用缓存
    /// </summary>
    /// <param name="paraName">缓存名称</param>
    /// <param name="paraValue">缓存主体</param>
    /// <param name="paraImage">附属二进制图片信息</param>
    public static void Get(string paraName, ref string paraValue, ref byte[] paraImage)
    {
    }
    /// <summary>
    /// 调用缓存
    /// </summary>
    /// <param name="paraName">缓存名称</param>
    /// <param name="paraImage">附属二进制图片信息</param>
    public static void Get(string paraName, ref byte[] paraImage)
    {
    }
    /// <summary>
    /// 清除缓存
    /// </summary>
    /// <param name="paraName"></param>
    public static void Clear(string paraName)
    {
    }
  }
}
namespace Brasator.FlowCore
{
    /// <summary>
    /// 系统日志
    /// </summary>
    public class SysLogger
    {
        /// <summary>
        /// 日志类型表
        /// </summary>
        public System.Data.DataTable dtbLogType;

        /// <summary>
        /// 记录用户日志
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="logType"></param>
        /// <param name="remark"></param>
        public static void Log(string userId, string logType, string remark)
        {
            Brasator.FlowCore.Data.SqlHelper.ExecuteNonQuery(global::FlowCore.DbConfig.ConnectionString, System.Data.CommandType.Text,
                "INSERT INTO org_log (user_id, log_type, remark, ip) VALUES (@user_id, @log_type, @remark, @ip)",
                new Microsoft.Data.SqlClient.SqlParameter("@ip", (object)RequestIp() ?? DBNull.Value),
                new Microsoft.Data.SqlClient.SqlParameter("@user_id", (object)userId ?? DBNull.Value),
                new Microsoft.Data.SqlClient.SqlParameter("@log_type", logType),
                new Microsoft.Data.SqlClient.SqlParameter("@remark", (object)remark ?? DBNull.Value));
        }

        /// <summary>
        /// 当前请求的客户端地址（有代理转发头时取其第一项）；不在请求中时为空
        /// </summary>
        private static string RequestIp()
        {
            Microsoft.AspNetCore.Http.HttpContext httpContext = new Microsoft.AspNetCore.Http.HttpContextAccessor().HttpContext;
            if (httpContext == null)
                return null;
            string forwardedFor = httpContext.Request.Headers["X-Forwarded-For"].ToString();
            return string.IsNullOrWhiteSpace(forwardedFor) ? httpContext.Connection.RemoteIpAddress?.ToString() : forwardedFor.Split(',')[0].Trim();
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="strLogType"></param>
        /// <param name="strRemark"></param>
        public static void Log(string strLogType, string strRemark)
        {
        }

        /// <summary>
        /// 记录异常日志
        /// </summary>
        /// <param name="e"></param>
        public static void Log(System.Exception e)
        {
        }

        /// <summary>
        /// 记录错误日志
        /// </summary>
        /// <param name="strError"></param>
        public static void Log(string strError)
        {
        }

        /// <summary>
        /// 系统的日志类型
        /// </summary>
        public enum LogType
        {
            #region 登录部分
            /// <summary>
            /// 登录成功
            /// </summary>
            Login,
            /// <summary>
            /// 安全退出
            /// </summary>
            Signout,
            /// <summary>
            /// 登录错误
            /// </summary>
            LoginError,
            /// <summary>
            /// 用户尝试登录
            /// </summary>
            LoginRetry,
            /// <summary>
            /// 用户登录IP错误
            /// </summary>
            IpError,
            /// <summary>
            /// 修改密码
            /// </summary>
            ChangePassword,
            /// <summary>
            /// 设置密码
            /// </summary>
            SetPassword,
            #endregion
            #region 部门操作
            /// <summary>
            /// 增加部门
            /// </summary>
            DeptAdd,
            /// <summary>
            /// 编辑部门
            /// </summary>
            DeptEdit,
            /// <summary>
            /// 删除部门
            /// </summary>
            DeptDelete,
            #endregion

            #region 用户操作
            /// <summary>
            /// 增加用户
            /// </summary>
            UserAdd,
            /// <summary>
            /// 编辑用户
            /// </summary>
            UserEdit,
            /// <summary>
            /// 删除用户
            /// </summary>
            UserDelete,
            /// <summary>
            /// 短信提示
            /// </summary>
            Sms,
            /// <summary>
            /// 短信提示遍历
            /// </summary>
            SmsRetry,
            /// <summary>
            /// 绑定手机号
            /// </summary>
            BindSecureMobile,
            /// <summary>
            /// 解绑手机号
            /// </summary>
            UnbindSecureMobile,
            /// <summary>
            /// 电子签章
            /// </summary>
            ESignature,
            #endregion

            #region 流程表单操作

            /// <summary>
            /// OpenForms 日志
            /// </summary>
            OpenForms,

            /// <summary>
            /// OpenForms 数据解密失败
            /// </summary>
            OpenFormsError,

            /// <summary>
            /// OpenForms 解密数据无效
            /// </summary>
            OpenFormsSubmitFailed,
            /// <summary>
            /// OpenForms 获取得到的日前记录是已经提交了的
            /// </summary>
            OpenFormsSubmitted,
            /// <summary>
            /// 流程删除
            /// </summary>
            FlowRunDelete,
            /// <summary>
            /// 删除流程表单数据
            /// </summary>
            FlowRunDeleteData,
            /// <summary>
            /// These members have no explicit values, so each takes the value of the one before
            /// plus one. Inserting or reordering members anywhere above shifts the numbers of
            /// everything after. Any log type stored as an integer would then read back as a
            /// different type.
            /// </summary>
            FlowTypeClearData,
            FlowDigitalArchiving,
            FlowConditionEvaluate,
            #endregion

            #region WebAPI工作台挂载应用代理
            /// <summary>
            /// WebAPI's number depends on every member above it.
            /// </summary>
            WebAPI,
            #endregion
            /// <summary>
            /// Adding new log types after this last member keeps the numbers of all existing
            /// members unchanged.
            /// </summary>
            CleanUpTemporary
        }
    }
}
namespace Brasator.FlowCore
{
    /// <summary>
    /// 系统日志
    /// </summary>
    public class SysLoggerToFile
    {
        /// <summary>
        /// 增加异常日志
        /// </summary>
        /// <param name="errorType"></param>
        /// <param name="errorMessage"></param>
        public static void Write(string errorType, string errorMessage)
        {

        }
    }
}
namespace Brasator.FlowCore
{
  /// <summary>
  /// 统一管理获取当前时间的API接口
  /// </summary>

  public class SysDateTime
  {
    /// <summary>
    /// 当前时间
    /// </summary>
    public static System.DateTime Now { get { return default(System.DateTime); } }

    /// <summary>
    /// 返回当前服务器端时区设置
    /// </summary>
    public static string TimeZone { get { return null; } }
  }
}
namespace Brasator.FlowCore
{
  /// <summary>
  /// Richtext控件是使用的IMG内的src属性为附件下载地址
  /// src中供附件下载每个参数都需要Base64编码
  /// 每个参数使用+连接
  /// 但Base64编码后的代码中可能含有+
  /// 导致附件Download页面在接受参数时将+解码为空,
  /// 导致编码和还原出来的数据不一致，导致介绍出来的数据出错
  /// 影响到IMG在浏览器中无法正确获取数据
  /// 
  /// 在WEBOFFICE中，用URL标记作URL的分界,
  /// 所以还有一个问题会出现在IMG后，IMG处理时也无法正确取得地址
  /// 
  /// 故在此实现IMG地址替换
  /// </summary>
  public class OfficeRichtextImages
  {
    /// <summary>
    /// 格式化Richtext内的IMG
    /// 将URL中的base64编码内的 + 替换为 $
    /// 将URL中的base64编码内的 / 替换为 _
    /// .在DisplayController页面中，还原替换的字符
    /// 
    /// 特别说明如果此替换功能允许，那么//机制就需要支持特别处理，以应对 某些类型的附件提供 + 参数值的情况。
    /// </summary>
    /// <param name="userId">用户</param>
    /// <param name="richtext">富文本数据</param>
    /// <returns></returns>
    public string FormatImagesSrc(string userId, string richtext)
    {
      return null;
    }

    /// <summary>
    /// 授权拥有富文本中IMG内附件的访问权限
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="richtext"></param>
    public void AuthImagesAccess(string userId, string richtext)
    {
    }
  }
}
namespace Brasator.FlowCore
{
  /// <summary>
  /// 亚马逊 S3 Amazon S3 AWSSDK.S3
  /// 针对本项目需求亦可能去对接其它对象存储方案；
  /// </summary>
  public class AmazonS3
  {
    /// <summary>
    /// Storage settings are held per instance. Two AmazonS3 objects can therefore build clients
    /// with different settings.
    /// </summary>
    private CloudStorageConfig storageConfig;//配置对象

    /// <summary>
    /// 是否启用（设置 CloudStorage:AmazonS3:Enable）
    /// </summary>
    public bool IsEnable { get { return string.Equals(Setting("Enable"), "true", StringComparison.OrdinalIgnoreCase); } }

    /// <summary>
    /// 设置 CloudStorage:AmazonS3:*
    /// </summary>
    private static string Setting(string name)
    {
      return DbConfig.Configuration?["CloudStorage:AmazonS3:" + name];
    }

    /// <summary>
    /// 构建 S3 Client
    /// </summary>
    /// <returns></returns>
    public Amazon.S3.AmazonS3Client GetS3Client()
    {
      // Each call builds a new client and hands it to the caller. AmazonS3Client is IDisposable,
      // so the caller owns its lifetime.
      Amazon.S3.AmazonS3Client result = null;
      Amazon.S3.AmazonS3Config config = new Amazon.S3.AmazonS3Config();
      {
        // The region stays fixed at USEast1 whatever service URL is used later.
        config.RegionEndpoint = Amazon.RegionEndpoint.USEast1;
        // Path-style addressing follows UsingPresignedURL. Turning presigned URLs off therefore
        // also switches requests to virtual-hosted bucket addressing.
        config.ForcePathStyle = this.UsingPresignedURL;
        // ServiceURL is set only when GetServiceUrl returns a non-empty value. Null or empty
        // leaves the SDK's default endpoint for the region.
        if (!string.IsNullOrEmpty(GetServiceUrl()))
        {
          // GetServiceUrl is read a second time here. Both calls must return the same value, or
          // the checked URL and the applied URL can differ.
          config.ServiceURL = GetServiceUrl();
        }
      }
      // The credentials come straight from GetAccessKey and GetSecretKey on every call. A change
      // in those values takes effect the next time a client is built.
      Amazon.Runtime.BasicAWSCredentials credentials = new Amazon.Runtime.BasicAWSCredentials(GetAccessKey(), GetSecretKey());
      result = new Amazon.S3.AmazonS3Client(credentials, config);
      return result;
    }

    /// <summary>
    /// 其它对象存储方案
    /// </summary>
    /// <returns></returns>
    private string GetServiceUrl()
    {
      // A null result means no custom endpoint, so the client uses the standard regional endpoint.
      string result = Setting("ServiceURL");
      return result;
    }

    private string GetAccessKey()
    {
      string result = Setting("AccessKey");
      return result;
    }

    private string GetSecretKey()
    {
      string result = Setting("SecretKey");
      return result;
    }

    public string BucketName { get { return Setting("BucketName"); } }
    /// <summary>
    /// This value also drives ForcePathStyle in GetS3Client, so it affects addressing as well as
    /// link generation.
    /// </summary>
    public bool UsingPresignedURL { get { return !string.Equals(Setting("UsingPresignedURL"), "false", StringComparison.OrdinalIgnoreCase); } }

    /// <param name="attachmentId"></param>
    /// <returns></returns>
    public string GenerateFlowFilesUniqueKeyPrefix(ref string attachmentId)
    {
      return null;
    }

    /// <param name="attachmentId"></param>
    /// <returns></returns>
    public string GenerateFlowComponentsFilesUniqueKeyPrefix(ref string attachmentId)
    {
      return null;
    }

    /// <param name="attachmentId"></param>
    /// <returns></returns>
    public string GenerateFlowImagesUniqueKeyPrefix(ref string attachmentId)
    {
      return null;
    }

    /// <param name="attachmentId"></param>
    /// <returns></returns>
    public string GenerateFlowOpenFormsUniqueKeyPrefix(ref string attachmentId)
    {
      return null;
    }

    /// <param name="attachmentId"></param>
    /// <returns></returns>
    public string GenerateOfficeUniqueKeyPrefix(ref string attachmentId)
    {
      return null;
    }

    /// <param name="keyPath"></param>
    /// <param name="fileName"></param>
    /// <returns></returns>
    public string GetUniqueKeyFileName(string keyPath, string fileName)
    {
      return null;
    }

    /// <param name="fullKey"></param>
    /// <param name="contentType"></param>
    /// <param name="inputStream"></param>
    public void UploadRequest(string fullKey, string contentType, System.IO.Stream inputStream)
    {
      using (Amazon.S3.AmazonS3Client client = GetS3Client())
      {
        client.PutObjectAsync(new Amazon.S3.Model.PutObjectRequest { BucketName = BucketName, Key = fullKey, ContentType = contentType, InputStream = inputStream, UseChunkEncoding = false }).GetAwaiter().GetResult();
      }
    }

    /// <param name="prefix"></param>
    /// <returns></returns>
    public bool PrefixHaveObjects(string prefix)
    {
      // The default is false, which callers should read as "no objects under this prefix".
      bool result = default(bool);
      using (Amazon.S3.AmazonS3Client client = GetS3Client())
      {
        Amazon.S3.Model.ListObjectsV2Response response = client.ListObjectsV2Async(new Amazon.S3.Model.ListObjectsV2Request { BucketName = BucketName, Prefix = prefix, MaxKeys = 1 }).GetAwaiter().GetResult();
        result = response.S3Objects != null && response.S3Objects.Count > 0;
      }
      return result;
    }

    /// <param name="fullKey"></param>
    /// <returns></returns>
    public bool ExistsObject(string fullKey)
    {
      // The default is false, which callers should read as "key not found".
      bool result = default(bool);
      using (Amazon.S3.AmazonS3Client client = GetS3Client())
      {
        try
        {
          client.GetObjectMetadataAsync(BucketName, fullKey).GetAwaiter().GetResult();
          result = true;
        }
        catch (Amazon.S3.AmazonS3Exception e) when (e.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
        }
      }
      return result;
    }

    /// <summary>
    /// 复制对象
    /// </summary>
    /// <param name="sourceKey"></param>
    /// <param name="destinationKey"></param>
    public void CopyObject(string sourceKey, string destinationKey)
    {
    }

    /// <summary>
    /// 删除文件
    /// </summary>
    /// <param name="fullKey"></param>
    /// <returns></returns>
    public void DeleteObject(string fullKey)
    {
      using (Amazon.S3.AmazonS3Client client = GetS3Client())
      {
        client.DeleteObjectAsync(BucketName, fullKey).GetAwaiter().GetResult();
      }
    }

    /// <summary>
    /// 获取签名连接
    /// </summary>
    /// <param name="fullKey"></param>
    /// <returns></returns>
    public string GetPreSignedDownload(string fullKey)
    {
      // A null result means no link is available. Callers should not build a redirect from it.
      string result = null;
      return result;
    }

    /// <summary>
    /// 获取签名链接
    /// </summary>
    /// <param name="fullKey"></param>
    /// <returns></returns>
    public string GetPreSignedPreview(string fullKey)
    {
      string result = null;
      return result;
    }

    /// <summary>
    ///  获取扩展名对应的 ContentType
    /// </summary>
    /// <param name="fileName"></param>
    /// <returns></returns>
    public string GetContentTypeByFileName(string fileName)
    {
      // The default is null, so callers need their own fallback content type before uploading.
      string result = null;
      return result;
    }
  }
}
