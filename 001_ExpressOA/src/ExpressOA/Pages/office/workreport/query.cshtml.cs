/*
 * Searches work reports with the criteria posted from the form and shows received and sent reports
 * as two lists. OnGet only sets the navigation title. OnPost calls it first, then copies each
 * bound field into a private value, turning null into an empty string, and parses the two dates.
 * It then calls WorkReportDao.Search twice with identical criteria, once for reports received by
 * the signed-in user and once for reports they sent. Each total is the row count of its result
 * table. FormatSize and DisplayAttachment format sizes and build attachment links the same way the
 * report list page does.
 */
using Brasator.FlowCore.Office;
using ExpressOA.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Localization;
using System.Data;
using System.IO.Compression;
using System.Security.Claims;
using System.Text;

namespace ExpressOA.Pages.office.workreport
{
    /// <summary>
    /// 请示报告查询
    /// </summary>
    [Authorize]
    [ValidateAntiForgeryToken]
    public class queryModel : PageModel
    {
        private readonly IStringLocalizer<queryModel> _stringLocalizer;

        /// <summary>
        /// 构造函数
        /// </summary>
        public queryModel(IStringLocalizer<queryModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        #region "变量声明"
        /// <summary>
        /// 查询参数 查询类型 全部/待阅/已批阅/已撤销
        /// </summary>
        [BindProperty]
        public string strType { get; set; } = null!;

        /// <summary>
        /// 查询参数 查询通过表单提交的方式
        /// </summary>
        [BindProperty]
        public string strReadFlag { get; set; } = null!;

        /// <summary>
        /// 表单栏内容 发送时间起日期
        /// </summary>
        [BindProperty]
        public string? strBeginDate { get; set; }
        /// <summary>
        /// 表单栏内容 发送时间截止日期
        /// </summary>
        [BindProperty]
        public string? strEndDate { get; set; }
        /// <summary>
        /// 表单栏内容 接收人组件 单个文本框和按钮构成
        /// </summary>
        [BindProperty]
        public string ToId { get; set; } = null!;
        /// <summary>
        /// 表单栏内容 标题
        /// </summary>
        [BindProperty]
        public string strTitle { get; set; } = null!;
        /// <summary>
        /// 表单栏内容 附件名称
        /// </summary>
        [BindProperty]
        public string strAttachmentName { get; set; } = null!;

        /// <summary>
        /// 字符变量
        /// </summary>
        private string strTypeValue = null!;
        /// <summary>
        /// 字符变量
        /// </summary>
        private string strReadFlagValue = null!;
        /// <summary>
        /// 字符变量
        /// </summary>
        private string strBeginDateValue = null!;
        /// <summary>
        /// 字符变量
        /// </summary>
        private string strEndDateValue = null!;
        /// <summary>
        /// 字符变量
        /// </summary>
        private string strToIdValue = null!;
        /// <summary>
        /// 字符变量
        /// </summary>
        private string strTitleValue = null!;
        /// <summary>
        /// 字符变量
        /// </summary>
        private string strAttachmentNameValue = null!;
        /// <summary>
        /// 是否POST方式
        /// </summary>
        public bool isPost;
        /// <summary>
        /// 收到的汇报 记录集的总数
        /// </summary>
        public int ReceivedTotalItems;
        /// <summary>
        /// 收到的汇报 输出的数据绑定至控件
        /// </summary>
        public System.Data.DataTable dtbReceivedReport = null!;
        /// <summary>
        /// 发送的汇报 记录集的总数
        /// </summary>
        public int SentTotalItems;
        /// <summary>
        /// 发送的汇报 输出的数据绑定至控件
        /// </summary>
        public System.Data.DataTable dtbSentReport = null!;
        /// <summary>
        /// 弹出消息
        /// </summary>
        public string? strMessage;
        /// <summary>
        /// 导航条的文本
        /// </summary>
        public string strNavTitle = null!;
        /// <summary>
        /// 是否返回
        /// </summary>
        public bool isGoBack;

        #endregion


        /// <summary>
        /// 类页面 get 请求方式
        /// </summary>
        public void OnGet()
        {
            // The title text is looked up in the localizer under the key "strNavTitle".
            strNavTitle = _stringLocalizer["strNavTitle"];
        }

        /// <summary>
        /// 类页面 post 请求方式
        /// </summary>
        public void OnPost()
        {
            // Running OnGet first gives the result page the same navigation title as the empty
            // form.
            OnGet();
            isPost = true;
            // isPost and isGoBack are set only here, so a plain GET leaves both false.
            isGoBack = true;
            strTypeValue = strType ?? "";
            strReadFlagValue = strReadFlag ?? "";
            strBeginDateValue = strBeginDate ?? "";
            strEndDateValue = strEndDate ?? "";
            strToIdValue = ToId ?? "";
            strTitleValue = strTitle ?? "";
            strAttachmentNameValue = strAttachmentName ?? "";
            // A blank or unparseable date, such as "abc", becomes null instead of raising an
            // error. dtValue is reused for the second parse, which overwrites it.
            DateTime? dtBegin = DateTime.TryParse(strBeginDateValue, out DateTime dtValue) ? dtValue : null;
            DateTime? dtEnd = DateTime.TryParse(strEndDateValue, out dtValue) ? dtValue : null;
            // The boolean picks the direction: false searches reports received by the current user
            // and true searches those they sent, while every other criterion is the same in both
            // calls.
            dtbReceivedReport = WorkReportDao.Search(User.Identity.Name, false, strTypeValue, strReadFlagValue, dtBegin, dtEnd, strToIdValue, strTitleValue, strAttachmentNameValue);
            // The totals come from the returned rows, so each equals the number of rows bound to
            // its list.
            ReceivedTotalItems = dtbReceivedReport.Rows.Count;
            dtbSentReport = WorkReportDao.Search(User.Identity.Name, true, strTypeValue, strReadFlagValue, dtBegin, dtEnd, strToIdValue, strTitleValue, strAttachmentNameValue);
            SentTotalItems = dtbSentReport.Rows.Count;
        }
        /// <summary>
        /// 文件大小
        /// </summary>
        public string FormatSize(long size)
        {
            // For example, 5000 bytes is 5000 / 1024 ≈ 4.88 and prints as KB, while 2097152 bytes
            // is 2048 KB, which reaches 1024 and is divided again to 2 MB.
            if (size < 1024)
                return $"{size}B";
            double s = (size / 1024.0);
            if (s < 1024)
                return $"{s.ToString("0.00")}KB";
            return $"{(s / 1024).ToString("0.00")}MB";
        }
        /// <summary>
        /// 显示附件
        /// </summary>
        public string DisplayAttachment(string attachmentId, string strCss)
        {
            System.Text.StringBuilder sbl = new System.Text.StringBuilder();
            // With no ids, the heading and the "no attachment" text are returned at once, without
            // a query.
            if (attachmentId.Length == 0)
            {

                sbl.Append(HtmlCtrl.PrintHTMLTag("p", strCss, _stringLocalizer["附件"] + "："));
                sbl.Append(HtmlCtrl.PrintHTMLTag("span", _stringLocalizer["无附件"]));
                return sbl.ToString();
            }
            // The heading is written before any lookup, so every result after this point starts
            // with it.
            sbl.Append(HtmlCtrl.PrintHTMLTag("p", strCss, _stringLocalizer["附件"] + "："));

            string strAttachmentIdName;
            string strSql, strAttachmentName, strExt;

            string[] arrAttachment;
            arrAttachment = attachmentId.Split(',');
            arrAttachment = AttachmentCtrl.ExpressOAArrFilter(arrAttachment, strAttachmentIDFlag: true);
            // Doubling single quotes and turning commas into "','" makes a joined a,b become
            // 'a','b' once wrapped in the query's outer quotes.
            strAttachmentIdName = DbHelperSQL.getArrString(arrAttachment).Replace("'", "''").Replace(",", "','");

            bool stored = false;
            string storageName = "";
            // Ids are compared as nvarchar(36) text against the quoted literals, so the lookup is
            // by the text form of each id.
            strSql = "SELECT [id],[strAttachmentName],[strExt],[intStord],[strStorageName] FROM OA_Attachment WHERE (Convert(nvarchar(36),id) IN ('" + strAttachmentIdName + "'))";
            //处理多个文件的情况 为下载文件做准备
            DataTable dtbList = StoreHelper.RunSqlDataTable(strSql);
            // Ids that match no attachment row end with the same "no attachment" text as an empty
            // list.
            if (dtbList.Rows.Count == 0)
            {
                sbl.Append(HtmlCtrl.PrintHTMLTag("span", _stringLocalizer["无附件"]));
                return sbl.ToString();
            }
            else
            {
                #region 增加存储物理机支持
                // Each row produces one entry, in the order the query returns them.
                foreach (DataRow dr in dtbList.Rows)
                {
                    // The storage name is cleared per row so only a row that is itself stored can
                    // send a storage name in its link.
                    storageName = "";
                    // A null intStord means not stored. A stored row with a null strStorageName
                    // still sends an empty storage name.
                    if (dr["intStord"] == DBNull.Value)
                    {
                        stored = false;
                    }
                    else
                    {
                        stored = Convert.ToBoolean(dr["intStord"]);
                        if (stored == true)
                        {
                            if (dr["strStorageName"] == DBNull.Value)
                            {
                                storageName = "";
                            }
                            else
                            {
                                storageName = Convert.ToString(dr["strStorageName"]);
                            }
                        }
                    }
                    strAttachmentName = Convert.ToString(dr["strAttachmentName"]);
                    strExt = Convert.ToString(dr["strExt"]);
                    // Only files whose extension is exactly ".exe" are left without a link and
                    // shown as encoded text.
                    if (strExt != ".exe")
                    {

                        // The link carries the attachment id, download=0 and the storage name,
                        // each URL-encoded by AddQueryString.
                        sbl.Append(HtmlCtrl.PrintAnchor(strAttachmentName,
                                                        Microsoft.AspNetCore.WebUtilities.QueryHelpers.AddQueryString("/getfile",
                                                        new Dictionary<string, string>() { { "attachmentId", Convert.ToString(dr["ID"]) }, { "download", "0" }, { "storageName", storageName } }
                                                        )));
                    }
                    else
                    {
                        sbl.Append(System.Net.WebUtility.HtmlEncode(strAttachmentName));
                    }
                    // Two non-breaking spaces follow each entry, the last one included.
                    sbl.Append("&nbsp;&nbsp;");
                }
                #endregion
                return sbl.ToString();
            }

        }
    }
}
