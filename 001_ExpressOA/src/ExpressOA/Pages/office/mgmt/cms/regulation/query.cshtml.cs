/*
 * Searches regulation posts by title and year range. OnPost builds a query joining posts, users,
 * departments and Box_File, then checks group read permission for the regulation type. It binds
 * the search values as parameters and fills dtbCmsPost, setting TotalItems to the row count. Only
 * posts with a non-deleted file in the CMS post file group match, and a post with several such
 * files appears once per file. Results are not paged.
 */
using System.Data;
using System.Diagnostics;
using ExpressOA.Base;
using ExpressOA.BusinessRules;
using ExpressOA.Code.Misc;
using ExpressOA.DbEntity;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;

namespace ExpressOA.Pages.office.mgmt.cms.regulation
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class queryModel : PageModel
    {
        #region "實作" v3.0

        #region "初始設定 v3.0"

        private readonly IStringLocalizer<queryModel> _stringLocalizer;

        public queryModel(IStringLocalizer<queryModel> stringLocalizer)
        {
            this._stringLocalizer = stringLocalizer;
        }

        #region "欄位檢查 v3.0"

        [BindProperty]
        public string strPostTitle { get; set; }

        [BindProperty]
        public string strBeginTime { get; set; }

        [BindProperty]
        public string strEndTime { get; set; }

        /// <summary>
        /// Fixed to the regulation section, so the search never covers other types.
        /// </summary>
        private string strTypeId = Models.CmsPosts.SectionTypeId(Brasator.FlowCore.Office.PostType.Regulation).ToString();

        #endregion

        public Boolean isPost = false;

        public long TotalItems;

        /// <summary>
        /// Starts as an empty table so the view can read Rows before any search has run.
        /// </summary>
        public DataTable dtbCmsPost = new();

        public string strMessage;

        #endregion

        public void OnGet()
        {
        }

        public void OnPost()
        {
            isPost = true;

            if (strMessage == null || strMessage.Length == 0)
            {
                // A null title becomes empty, so the LIKE pattern '%' + '' + '%' matches every
                // title.
                if (strPostTitle == null)
                    strPostTitle = "";

                // Title matching concatenates wildcards around the bound value, years are compared
                // against inclusive bounds, and the newest post id comes first.
                string strSql =
                    "SELECT Cms_Post.f_cms_post_id, Cms_Post.f_cms_type_id, Cms_Post.f_cms_post_title, Cms_Post.f_cms_post_ip_address," +
                    " Cms_Post.f_cms_post_browser, Sys_User.f_user_id, Sys_User.f_user_name, Sys_Dept.f_dept_name, Cms_Post.f_cms_post_date," +
                    " Cms_Post.f_cms_post_content FROM Cms_Post, Sys_User, Sys_Dept, Box_File" +
                    " WHERE Cms_Post.f_user_id = Sys_User.f_user_id AND Box_File.del_groupid = '" +
                    Constant.strFileGroupCmsPost + "' AND" +
                    " Box_File.del = '0' AND Box_File.rid = Cms_Post.f_cms_post_id AND" +
                    " Cms_Post.f_cms_type_id = @TypeId AND" +
                    " Cms_Post.f_cms_post_title LIKE N'%' + @PostTitle + N'%'" +
                    " AND Cms_Post.f_cms_post_year >= @BeginYear" +
                    " AND Cms_Post.f_cms_post_year <= @EndYear" +
                    " AND (Sys_User.f_dept_id = Sys_Dept.f_dept_id" +
                    ") ORDER BY Cms_Post.f_cms_post_id DESC";
                dynamic dbCommand = null;

                // Adds to the shared dbCommand, sending null values as DBNull.
                void AddParameter(string strName, object objValue)
                {
                    var parameter = dbCommand.CreateParameter();
                    parameter.ParameterName = strName;
                    parameter.Value = objValue ?? DBNull.Value;
                    dbCommand.Parameters.Add(parameter);
                }

                UserInfo userInfo = HttpContext.RequestServices.GetRequiredService<UserInfo>();
                try
                {
                    // v3.0
                    using (var dbContext = new ExpOAContext(new DbContextOptions<ExpOAContext>()))
                    {
                        dbCommand = dbContext.Database.GetDbConnection().CreateCommand();

                        // * 驗證讀取權限 v3.0

                        if (ValidationBLL.chkGroupReadAuth(strTypeId, userInfo.intPolicy) == false)
                        {
                            // The message is wrapped in a list here because this return skips the
                            // wrapping at the end of OnPost.
                            strMessage = "<li>" + _stringLocalizer["很抱歉！您尚未擁有此類看板的讀取權限！"] + "</li>";
                            strMessage = "<ul>" + strMessage + "</ul>";
                            return;
                        }

                        // ************

                        dbCommand.CommandText = strSql;
                        AddParameter("@TypeId", strTypeId);
                        AddParameter("@PostTitle", SQLUtilities.ReplaceSqlMeta(strPostTitle));
                        // Empty bounds become "0" and "9999", covering all years; for example, a
                        // begin of "2020" with no end searches 2020 through 9999. The title is
                        // passed through SQLUtilities.ReplaceSqlMeta before binding.
                        AddParameter("@BeginYear",
                            strBeginTime == null || strBeginTime.Length == 0 ? "0" : strBeginTime);
                        AddParameter("@EndYear",
                            strEndTime == null || strEndTime.Length == 0 ? "9999" : strEndTime);

                        // v3.0
                        using (var adapter = new Npgsql.NpgsqlDataAdapter())
                        {
                            adapter.SelectCommand = dbCommand;
                            adapter.Fill(dtbCmsPost);
                            // TotalItems counts every returned row, including repeats of a post
                            // that has several files.
                            TotalItems = dtbCmsPost.Rows.Count;
                        }
                    }
                }
                catch (Exception e)
                {
                    string estr1 = "[CMS] Sql: " + strSql;
                    string estr99 = " Exception: " + e;
#pragma warning disable CA1416 // 驗證平台相容性
                    if (OperatingSystem.IsWindows())
                    EventLog.WriteEntry(Constant.strEventLog, estr1 + estr99, EventLogEntryType.Error,
                        Constant.intEventCms);
#pragma warning restore CA1416 // 驗證平台相容性

                    // ****** add to log
                    if (dbCommand != null)
                        Logger.addLogException(e.Message, estr1 + estr99, Constant.intEventCms);
                    Logger.SaveLogException(e.ToString());

                    strMessage = e.Message;
                }
            }

            // On a successful search strMessage is null, giving "<ul><li></li></ul>".
            strMessage = "<ul><li>" + strMessage + "</li></ul>";
        }

        #endregion
    }
}
