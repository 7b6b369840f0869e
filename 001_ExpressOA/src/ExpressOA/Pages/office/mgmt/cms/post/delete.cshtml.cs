/*
 * Deletes one CMS post from a GET request. It turns type_id into a number, then checks the user's
 * group read permission for that type. A joined query confirms the post exists under that type and
 * supplies its title. The post is then deleted through Models.CmsPosts and a delete log entry is
 * written. Success and failure both redirect to the index page with the same type_id and pager; a
 * failure also passes the exception message as msg, which the index page shows.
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

namespace ExpressOA.Pages.office.mgmt.cms.post
{
    [Authorize]
    public class deleteModel : PageModel
    {
        #region "實作" v3.0

        #region "初始設定 v3.0"

        /// <summary>
        /// Kept as a string because the raw value goes to chkGroupReadAuth and back into the
        /// redirect, while the query uses a separately converted number.
        /// </summary>
        [BindProperty(Name = "type_id", SupportsGet = true)]
        public string strTypeId { get; set; }

        [BindProperty(Name = "id", SupportsGet = true)]
        public int intPostId { get; set; }

        [BindProperty(Name = "pager", SupportsGet = true)]
        public long intPage { get; set; }

        #endregion

        public void OnGet()
        {
            long lngTypeId;

            // A missing type_id becomes 0. This conversion runs before the try block, so a
            // non-numeric value throws here rather than reaching the redirect handler.
            if (strTypeId == null)
                lngTypeId = 0;
            else
                lngTypeId = Convert.ToInt64(strTypeId);

            // The post id is bound as a parameter, and the type id is inlined as a quoted number.
            // A post can match more than one Cms_Type row (its own type and any child whose parent
            // id equals it), but only the first row is read below.
            string strSql =
                "SELECT Cms_Post.f_cms_post_id, Cms_Post.f_cms_type_id, Cms_Post.f_cms_post_title, Cms_Post.f_cms_post_ip_address," +
                " Cms_Post.f_cms_post_browser, Sys_User.f_user_id, Sys_User.f_user_name, Sys_Dept.f_dept_name, Cms_Post.f_cms_post_date" +
                " FROM Cms_Post, Sys_User, Sys_Dept, Cms_Type" +
                " WHERE Cms_Post.f_user_id = Sys_User.f_user_id" +
                " AND (Cms_Type.f_cms_type_id = Cms_Post.f_cms_type_id OR Cms_Type.f_cms_type_parent_id = Cms_Post.f_cms_type_id)" +
                " AND Cms_Post.f_cms_post_id = @intPostId" +
                " AND Cms_Post.f_cms_type_id = '" + lngTypeId + "'" +
                " AND (Sys_User.f_dept_id = Sys_Dept.f_dept_id)"
                    ;
            UserInfo userInfo = HttpContext.RequestServices.GetRequiredService<UserInfo>();
            DataTable dtbCmsPost = new();
            // Declared outside the try so the catch block can tell whether a command was created
            // before it writes the database exception log.
            dynamic dbCommand = null;

            try
            {
                // v3.0 弱掃 Exception 處理
                using (var dbContext = new ExpOAContext(new DbContextOptions<ExpOAContext>()))
                {
                    dbCommand = dbContext.Database.GetDbConnection().CreateCommand();

                    // * 驗證讀取權限 v3.0
                    if (ValidationBLL.chkGroupReadAuth(strTypeId, userInfo.intPolicy) == false)
                    {
                        throw new Exception("很抱歉！您尚未擁有此類看板的讀取權限！");
                    }

                    // ************

                    dbCommand.CommandText = strSql;
                    var parameter = dbCommand.CreateParameter();
                    parameter.ParameterName = "@intPostId";
                    parameter.Value = intPostId;
                    dbCommand.Parameters.Add(parameter);

                    // v3.0
                    using (var adapter = new Npgsql.NpgsqlDataAdapter())
                    {
                        adapter.SelectCommand = dbCommand;
                        adapter.Fill(dtbCmsPost);
                    }
                }

                // No rows means the post is gone, belongs to another type, or its user has no
                // matching department row; all of these redirect with the not-found message.
                if (dtbCmsPost.Rows.Count == 0)
                    throw new Exception("很抱歉！該筆資料已不存在。");
                var dtrCmsPost = dtbCmsPost.Rows[0];

                // Index 2 is f_cms_post_title in the SELECT column order.
                string strPostTitle = dtrCmsPost[2].ToString();
                // The delete is by id only, so the query above is what ties the deletion to the
                // requested type.
                Models.CmsPosts.Delete(intPostId);

                // ****** add to log
                string strDesc = "新增布告訊息於「" + strPostTitle + "」中";
                Logger.addLogDelete(strDesc, Constant.intEventCms);
                // ******
                Response.Redirect(Url.Page("index", new { type_id = strTypeId, pager = intPage }));
            }
            catch (Exception e)
            {
                string estr1 = "[CMS] Sql: " + strSql;
                string estr99 = " Exception: " + e;
#pragma warning disable CA1416 // 驗證平台相容性
                // The Windows event log is written only on Windows; on other platforms only the
                // Logger calls record the failure.
                if (OperatingSystem.IsWindows())
                EventLog.WriteEntry(Constant.strEventLog, estr1 + estr99, EventLogEntryType.Error,
                    Constant.intEventCms);
#pragma warning restore CA1416 // 驗證平台相容性

                // ****** add to log
                if (dbCommand != null)
                    Logger.addLogException(e.Message, estr1 + estr99, Constant.intEventCms);
                Logger.SaveLogException(e.ToString());

                // The index page reads this message from the msg query value.
                string strMessage = e.Message;
                Response.Redirect(Url.Page("index", new { type_id = strTypeId, pager = intPage, msg = strMessage }));
            }
        }

        #endregion
    }
}
