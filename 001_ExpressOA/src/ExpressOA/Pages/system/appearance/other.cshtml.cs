/*
 * Shows and saves the appearance settings for home layout, menu width, online-number flag,
 * department list width and attachment image size. OnGet reads the current values from
 * ConfigManager into the bound properties and splits the home layout into a left and a right part.
 * OnPost writes each bound value through SysParaDao.SetPara under its own key. It then calls
 * OnGet, so the form shows what ConfigManager now returns, and sets the save message after it.
 */
using ExpressOA.Code;
using Brasator.FlowCore;
using Brasator.FlowCore.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.system.appearance
{
    /// <summary>
    /// 网站外观 其他设置
    /// </summary>
    [Authorize]
    public class otherModel : PageModel
    {
        private readonly IStringLocalizer<otherModel> _stringLocalizer;

        /// <summary>
        /// 构造函数
        /// </summary>
        public otherModel(IStringLocalizer<otherModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;//页面多语言
        }

        #region "变量声明"

        /// <summary>
        /// 首页布局
        /// </summary>
        [BindProperty]
        public string strHomeLayout { get; set; } = null!;

        /// <summary>
        /// 模块位置
        /// </summary>
        [BindProperty]
        public string strMenuWidth { get; set; } = null!;
        /// <summary>
        /// 模块个数
        /// </summary>
        [BindProperty]
        public string strOnlineNumber { get; set; } = null!;
        /// <summary>
        /// 文件夹树宽度
        /// </summary>
        [BindProperty]
        public string strDeptListWidth { get; set; } = null!;
        /// <summary>
        /// 窗体高
        /// </summary>
        [BindProperty]
        public string strHeight { get; set; } = null!;
        /// <summary>
        /// 窗体宽
        /// </summary>
        [BindProperty]
        public string strWidth { get; set; } = null!;
        /// <summary>
        /// 字符变量 首页左侧TAB标签数量
        /// </summary>
        private string strTabCount = null!;
        /// <summary>
        /// 字符变量 
        /// </summary>
        private string strSettingName = null!;
        /// <summary>
        /// 字符变量 
        /// </summary>
        private string strSettingValue = null!;
        /// <summary>
        /// 字符变量
        /// </summary>
        private string strSettingItem = null!;
        /// <summary>
        /// 字符变量 数据表
        /// </summary>
        private string strTableName = null!;
        /// <summary>
        /// 字符变量 数据库连接
        /// </summary>
        private string strConnection = null!;
        /// <summary>
        /// 首页左侧
        /// </summary>
        public string strLitHomeLeft = "";
        /// <summary>
        /// 首页右侧
        /// </summary>
        public string strLitHomeRight = "";
        /// <summary>
        /// 弹出消息
        /// </summary>
        public string? strMessage;
        #endregion
        /// <summary>
        /// 类页面 get 请求方式
        /// </summary>
        public void OnGet()
        {
            ConfigManager config = new ConfigManager();
            strHomeLayout = config.AppearanceHomeLayout;
            strMenuWidth = config.AppearanceMenuWidth;
            // The boolean setting is shown as "1" or "0", the same text OnPost stores under
            // AppearanceOnlineNumber.
            strOnlineNumber = config.AppearanceOnlineNumber ? "1" : "0";
            strDeptListWidth = config.AppearanceDeptListWidth;
            strHeight = config.AppearanceAttachImageHeight;
            strWidth = config.AppearanceAttachImageWidth;
            // 首页布局：左侧|右侧
            string[] strLayout = (strHomeLayout ?? "").Split('|');
            strLitHomeLeft = strLayout[0];
            strLitHomeRight = strLayout.Length > 1 ? strLayout[1] : "";
        }
        /// <summary>
        /// 类页面 post 请求方式
        /// </summary>
        public void OnPost()
        {
            // Each posted value is saved as text under the key matching the ConfigManager property
            // that OnGet reads back.
            SysParaDao.SetPara("AppearanceHomeLayout", strHomeLayout);
            SysParaDao.SetPara("AppearanceMenuWidth", strMenuWidth);
            SysParaDao.SetPara("AppearanceOnlineNumber", strOnlineNumber);
            SysParaDao.SetPara("AppearanceDeptListWidth", strDeptListWidth);
            SysParaDao.SetPara("AppearanceAttachImageHeight", strHeight);
            SysParaDao.SetPara("AppearanceAttachImageWidth", strWidth);
            // Reloading through OnGet after saving means the page shows the values as read back
            // from configuration; the success message is set after the reload so it is not
            // cleared.
            OnGet();
            strMessage = _stringLocalizer["SaveSuccess"];
        }
    }
}
