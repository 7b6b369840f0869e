/*
 * Lists the signed-in user's work reports one page at a time and builds attachment links for the
 * page to render. OnGet first asks WorkReportDao for a count row and then clamps the requested
 * page into the valid range with TotalPages. It then fetches that page's rows and builds the pager
 * HTML with AppPager. DisplayAttachment turns a comma-separated list of attachment ids into HTML:
 * it looks the ids up in OA_Attachment and adds one /getfile link per row, or only the encoded
 * name for .exe files. FormatSize prints a byte count as B, KB or MB.
 */
using Brasator.FlowCore;
using Brasator.FlowCore.Office;
using ExpressOA.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;
using System.Security.Claims;
using System.Text;
using System.Web;

namespace ExpressOA.Pages.office.workreport
{
    /// <summary>
    /// 工作汇报小结 首页
    /// </summary>
    [Authorize]
    public class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;

        /// <summary>
        /// 构造函数
        /// </summary>
        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        #region "变量声明"
        /// <summary>
        /// 查询参数 分页页数
        /// </summary>
        [BindProperty(Name = "pager", SupportsGet = true)]
        public long CurrentPage { get; set; }

        /// <summary>
        /// 未读 总记录数
        /// </summary>
        public long TotalNew;
        /// <summary>
        /// 总记录数
        /// </summary>
        public long TotalItems;
        /// <summary>
        /// 每页显示的记录数
        /// </summary>
        public int PageSize;
        /// <summary>
        /// 分页html字符串
        /// </summary>
        public string strPager = null!;
        /// <summary>
        /// 计算总页数。如果没有记录，总页数为1
        /// </summary>
        public long TotalPages => TotalItems == 0 ? 1 : (TotalItems + PageSize - 1) / PageSize;

        /// <summary>
        /// 数值变量
        /// </summary>
        private long longCurrentPageValue;

        /// <summary>
        /// 记录集
        /// </summary>
        public DataTable dtbReport = null!;
        /// <summary>
        /// 弹出消息
        /// </summary>
        public string? strMessage;
        /// <summary>
        /// 文件大小
        /// </summary>
        public string FormatSize(long size)
        {
            // Below 1024 the size prints as whole bytes; above that it is divided by 1024, and
            // again if still 1024 or more, with two decimals. For example, 1536 bytes becomes 1.5
            // printed as KB.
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
            // An empty id list yields the heading plus the "no attachment" text without querying
            // the database.
            if (attachmentId.Length == 0)
            {

                sbl.Append(HtmlCtrl.PrintHTMLTag("p", strCss, _stringLocalizer["附件"] + "："));
                sbl.Append(HtmlCtrl.PrintHTMLTag("span", _stringLocalizer["无附件"]));
                return sbl.ToString();
            }
            sbl.Append(HtmlCtrl.PrintHTMLTag("p", strCss, _stringLocalizer["附件"] + "："));

            string strAttachmentIdName;
            string strSql, strAttachmentName, strExt;

            string[] arrAttachment;
            arrAttachment = attachmentId.Split(',');
            arrAttachment = AttachmentCtrl.ExpressOAArrFilter(arrAttachment, strAttachmentIDFlag: true);
            // Single quotes are doubled and each comma becomes "','", so a joined string a,b
            // placed inside the outer quotes of the query yields IN ('a','b').
            strAttachmentIdName = DbHelperSQL.getArrString(arrAttachment).Replace("'", "''").Replace(",", "','");

            bool stored = false;
            string storageName = "";
            // The id column is converted to nvarchar(36) so it can be compared with the quoted
            // text literals built above.
            strSql = "SELECT [id],[strAttachmentName],[strExt],[intStord],[strStorageName] FROM OA_Attachment WHERE (Convert(nvarchar(36),id) IN ('" + strAttachmentIdName + "'))";
            //处理多个文件的情况 为下载文件做准备
            DataTable dtbList = StoreHelper.RunSqlDataTable(strSql);
            // Ids that match no row give the same "no attachment" text as an empty list.
            if (dtbList.Rows.Count == 0)
            {
                sbl.Append(HtmlCtrl.PrintHTMLTag("span", _stringLocalizer["无附件"]));
                return sbl.ToString();
            }
            else
            {
                #region 增加存储物理机支持
                foreach (DataRow dr in dtbList.Rows)
                {
                    // storageName is reset for every row so a name from an earlier stored
                    // attachment is not carried into a later row's link.
                    storageName = "";
                    // A null intStord counts as not stored. Only rows flagged as stored pass their
                    // strStorageName, or an empty name when that is null, on to the link.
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
                    strAttachmentName = Convert.ToString(dr["strAttachmentName"])!;
                    strExt = Convert.ToString(dr["strExt"])!;
                    // Files with the ".exe" extension get no download link, only their
                    // HTML-encoded name.
                    if (strExt != ".exe")
                    {

                        // The link targets /getfile with the attachment id, download=0 and the
                        // storage name as query values, and AddQueryString URL-encodes each value.
                        sbl.Append(HtmlCtrl.PrintAnchor(strAttachmentName,
                                                        Microsoft.AspNetCore.WebUtilities.QueryHelpers.AddQueryString("/getfile",
                                                        new Dictionary<string, string>() { { "attachmentId", Convert.ToString(dr["ID"])! }, { "download", "0" }, { "storageName", storageName } }
                                                        )));
                    }
                    else
                    {
                        sbl.Append(System.Net.WebUtility.HtmlEncode(strAttachmentName));
                    }
                    // Two non-breaking spaces follow every entry, including the last one.
                    sbl.Append("&nbsp;&nbsp;");
                }
                #endregion
                return sbl.ToString();
            }

        }
        #endregion

        /// <summary>
        /// 类页面 get 请求方式
        /// </summary>
        public void OnGet()
        {
            string strUserId = User.Identity.Name;
            // PageSize is read from the system configuration on each request, and TotalPages
            // depends on it.
            PageSize = new Belsalia.FlowCore.SystemConfig().PageSize;
            // This first call, made with the flag true, is read only for the "total" column of its
            // first row; it also fills TotalNew.
            TotalItems = Convert.ToInt64(WorkReportDao.SelectPaged(PageSize, 1, true, strUserId, ref TotalNew).Rows[0]["total"]);
            // Clamp keeps the page between 1 and TotalPages, so a missing pager gives page 1 and
            // pager=99 with 3 pages gives page 3. It must run after TotalItems and PageSize are
            // set, because TotalPages reads both.
            longCurrentPageValue = Math.Clamp(CurrentPage, 1, TotalPages);
            // Writing the clamped value back means the row fetch, the pager bar and the rendered
            // page all use the corrected number.
            CurrentPage = longCurrentPageValue;
            dtbReport = WorkReportDao.SelectPaged(PageSize, CurrentPage, false, strUserId, ref TotalNew);
            strPager = new AppPager(TotalItems, CurrentPage, PageSize).GetPagerBar("");
            // Shows any message another request left in TempData under "Message"; strMessage is
            // null when there is none.
            strMessage = TempData["Message"] as string;
        }
    }
}
