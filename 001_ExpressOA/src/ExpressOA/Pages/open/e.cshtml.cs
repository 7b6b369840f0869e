/*
 * Serves the page opened from a QR code for a handwritten e-signature, rate limited under the
 * "openEndpoints" policy. Both handlers first run Validate, which gets the signer, the flow run id
 * and the expiry from the token through ESignatureToken.Validate. If the token is unknown or
 * expired, only a message is set. GET loads the run name and the site base URL for the page. POST
 * checks that the posted signature decodes as base64 and hands it to ESignatureToken.Done together
 * with the token.
 */
using ExpressOA.Code;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Brasator.FlowCore;

namespace ExpressOA.Pages.open
{
    /// <summary>
    /// 手机二维码电子签章
    /// </summary>
    [ValidateAntiForgeryToken]
    [Microsoft.AspNetCore.RateLimiting.EnableRateLimiting("openEndpoints")]
    public class eModel : PageModel
    {
        private readonly IStringLocalizer<eModel> _stringLocalizer;

        /// <summary>
        /// 构造函数
        /// </summary>
        public eModel(IStringLocalizer<eModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        #region "变量声明"

        /// <summary>
        /// 字符变量
        /// </summary>
        private string strRandomValue = null!;
        /// <summary>
        /// 字符变量
        /// </summary>
        private string strOrientationValue = null!;
        /// <summary>
        /// 字符变量
        /// </summary>
        private string strHandSignDataValue = null!;

        /// <summary>
        /// 查询参数 随机码
        /// </summary>
        [BindProperty(Name = "token", SupportsGet = true)]
        public string strRandom { get; set; } = null!;

        /// <summary>
        /// 查询参数 绘制方向  0=横屏 1=竖屏
        /// </summary>
        [BindProperty(Name = "orientation", SupportsGet = true)]
        public string strOrientation { get; set; } = null!;

        /// <summary>
        /// 绘制电子签章 数据段
        /// </summary>
        [BindProperty]
        public string strHandSignData { get; set; } = null!;

        /// <summary>
        /// 事项ID 数据段
        /// </summary>
        public long longRunId;

        /// <summary>
        /// 事项名称 数据段
        /// </summary>
        public string strRunName = null!;

        /// <summary>
        /// 网站URL 数据段
        /// </summary>
        public string strMobileWebURL = null!;

        /// <summary>
        /// 额外弹出框里广告图背景色
        /// </summary> 
        public string EsignColor = "008000";//默认背景色
        /// <summary>
        /// 额外背景色
        /// </summary>
        public string eSignRealColor = "";//没指定的情况下与签章背景色相同
        /// <summary>
        /// 字体大小
        /// </summary>
        public string EsignTipSize = "25";//字体大小
        /// <summary>
        /// 高度
        /// </summary>
        public string eSignHeight = "60";//高度
        /// <summary>
        /// Seconds left before the token expires, set by Validate.
        /// </summary>
        public int totalSeconds;

        /// <summary>
        /// 弹出消息
        /// </summary>
        public string? strMessage;
        #endregion


        /// <summary>
        /// 类页面 get 请求方式
        /// </summary>
        public async void OnGetAsync()
        {
            // 二维码的令牌：签名人、工作与失效时间；失效或不存在时只有消息
            if (!Validate())
                return;
            // The run id comes from the token, and the first row's run_name is the name shown for
            // the signature.
            strRunName = Convert.ToString(FlowRunDao.SelectInfoByRunId(longRunId).Rows[0]["run_name"]);
            // The base URL is built from scheme, host and path base, with no trailing slash.
            strMobileWebURL = Request.Scheme + "://" + Request.Host + Request.PathBase;
        }

        /// <summary>
        /// 令牌有效时为 true（填 longRunId 与剩余秒数 totalSeconds），否则 strMessage 为失效提示
        /// </summary>
        private bool Validate()
        {
            strRandomValue = strRandom ?? "";
            // Any orientation other than "1", including none, is treated as "0".
            strOrientationValue = strOrientation == "1" ? "1" : "0";
            string strUserId = "", strValidTimeTo = "";
            ESignatureToken.Validate(strRandomValue, ref strUserId, ref longRunId, ref strValidTimeTo);
            // The token is rejected when no user comes back, when the expiry text does not parse,
            // or when the expiry is now or already past.
            if (string.IsNullOrEmpty(strUserId) || !DateTime.TryParse(strValidTimeTo, out DateTime dtmValidTo) || dtmValidTo <= DateTime.Now)
            {
                strMessage = "二维码已失效，请重新扫码";
                return false;
            }
            // The cast truncates toward zero, so 90.7 seconds left gives 90.
            totalSeconds = (int)(dtmValidTo - DateTime.Now).TotalSeconds;
            return true;
        }

        /// <summary>
        /// 类页面 post 请求方式
        /// </summary>
        public async void OnPostAsync()
        {
            // 手写签名（图片数据）交给令牌所属的工作；令牌随之用完
            if (!Validate())
                return;
            strHandSignDataValue = strHandSignData ?? "";
            // A data URL such as "data:image/png;base64,AAAA" is cut after its first comma so only
            // the base64 part is checked; any other input is checked whole.
            string strBase64 = strHandSignDataValue.StartsWith("data:", StringComparison.OrdinalIgnoreCase) ? strHandSignDataValue[(strHandSignDataValue.IndexOf(',') + 1)..] : strHandSignDataValue;
            // Base64 never decodes to more bytes than its length, so a buffer of strBase64.Length
            // is large enough, and the check fails only when the data is empty or malformed.
            if (strHandSignDataValue == "" || !Convert.TryFromBase64String(strBase64.Trim(), new byte[strBase64.Length], out _))
            {
                // OnGetAsync runs Validate again and fills the run name and base URL. The message
                // is set afterwards, so it is the one shown.
                OnGetAsync();
                strMessage = "请先签名";
                return;
            }
            // The full posted string, including any data: prefix, is what Done receives with the
            // token.
            ESignatureToken.Done(strRandomValue, strHandSignDataValue);
            strRunName = Convert.ToString(FlowRunDao.SelectInfoByRunId(longRunId).Rows[0]["run_name"]);
            strMessage = "签名已提交";
        }
    }
}
