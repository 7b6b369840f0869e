/*
 * Posts a new regulation notice whose type is fixed to the regulation section. OnPost collects
 * validation errors as HTML fragments in strMessage. Only when there are none does it open one
 * transaction to insert the Cms_Post row, read the new id with lastval(), and attach Box_File rows
 * uploaded under strTempGuid to that id. It then writes an access log and commits. On success the
 * form is reset and the method returns before the final list wrapping; the error paths end with
 * strMessage wrapped in a ul list.
 */
using System.Diagnostics;
using ExpressOA.Base;
using ExpressOA.BusinessRules;
using ExpressOA.Code.Misc;
using ExpressOA.DbEntity;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;

namespace ExpressOA.Pages.office.mgmt.cms.regulation
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class newModel : PageModel
    {
        private readonly IStringLocalizer<newModel> _stringLocalizer;

        #region "實作" v3.0

        #region "初始設定 v3.0"

        public newModel(IStringLocalizer<newModel> stringLocalizer)
        {
            this._stringLocalizer = stringLocalizer;
        }

        #region "欄位檢查 v3.0"

        [BindProperty]
        public string ToId { get; set; }

        [BindProperty]
        public string ToUser { get; set; }

        [BindProperty]
        public string strPostTitle { get; set; }

        [BindProperty]
        public string strPostContent { get; set; }

        [BindProperty]
        public Boolean isPublished { get; set; }

        [BindProperty]
        public Boolean isAllowComment { get; set; }

        /// <summary>
        /// Groups files uploaded before the post exists; it is matched against Box_File.del_group
        /// once the post id is known.
        /// </summary>
        [BindProperty]
        public string strTempGuid { get; set; }

        private string strTypeId = Models.CmsPosts.SectionTypeId(Brasator.FlowCore.Office.PostType.Regulation).ToString();

        private bool blnWriteFirst;

        #endregion

        #region "檔案 v3.0"

        public long intMaxFileSize;

        public string strAttachMaxSize;

        #endregion

        public Boolean isPost = false;

        public string strMessage, strStorageError;

        #endregion

        public void OnGet()
        {
        }

        public void OnPost()
        {
            isPost = true;

            // Each fragment ends with "</li><li>" so several fragments joined and then wrapped at
            // the end form consecutive list items.
            if (TextValidation.ValidateTitle(strPostTitle, 1) == false)
            {
                if (strPostTitle == null || strPostTitle.Length == 0)
                    strMessage += _stringLocalizer["標題</font>欄位尚未填寫</li><li>"];
                else
                    strMessage += _stringLocalizer["標題</font>欄位過長或含有不合法的字元</li><li>"];
            }


            // Posting to the strCmsTableId target is rejected unless blnWriteFirst is true.
            if (ToId == Constant.strCmsTableId && blnWriteFirst == false)
                strMessage += _stringLocalizer["非指定群組成員無法發表法規公告</li><li>"];

            if (strMessage == null || strMessage.Length == 0)
            {
                // strSql appears only in the logged error text; the statements actually run are
                // built inside the try block.
                const string strSql = "SELECT 1 as abcde";
                dynamic dbCommand = null;

                // Every call adds to the one shared dbCommand, so parameters from earlier
                // statements stay attached to later ones. A null value is sent as DBNull.
                void AddParameter(string strName, object objValue)
                {
                    var parameter = dbCommand.CreateParameter();
                    parameter.ParameterName = strName;
                    parameter.Value = objValue ?? DBNull.Value;
                    dbCommand.Parameters.Add(parameter);
                }

                try
                {
                    // 事務
                    using (var dbContext = new ExpOAContext(new DbContextOptions<ExpOAContext>()))
                    {
                        // If an exception skips Commit, disposing the context ends the transaction
                        // without committing the insert.
                        IDbContextTransaction transaction = dbContext.Database.BeginTransaction();
                        dbCommand = dbContext.Database.GetDbConnection().CreateCommand();

                        UserInfo userInfo = HttpContext.RequestServices.GetRequiredService<UserInfo>();
                        string strPostIp = WebUtility.GetIP();
                        string strPostBrowser = HttpContext.Request.Headers["User-Agent"];
                        string strPostUser = userInfo.strUserID;

                        // v3.0 改寫box
                        string strSql_temp =
                            $"INSERT INTO Cms_Post VALUES (@ToId,@TypeId,@PostTitle,@PostContent,1,{(isPublished ? "1" : "0")},{(isAllowComment ? "1" : "0")},GetDate(),@PostIp,@PostBrowser,@PostUser,0)";

                        AddParameter("@ToId", ToId);
                        AddParameter("@TypeId", strTypeId);
                        AddParameter("@PostTitle", strPostTitle);
                        AddParameter("@PostContent", strPostContent);
                        AddParameter("@PostIp", strPostIp);
                        AddParameter("@PostBrowser", strPostBrowser);
                        AddParameter("@PostUser", strPostUser);

                        SQLUtilities.ExecuteSQLDbEntity(strSql_temp, dbCommand);

                        // In PostgreSQL, lastval() returns the last sequence value produced in
                        // this session, which is the id of the row just inserted.
                        dbCommand.CommandText = "Select lastval()";
                        // v4.0 改寫
                        long intPostID = Convert.ToInt64(dbCommand.ExecuteScalar());

                        // v3.0 -> v5.0 改寫box
                        string strSql_temp2 = "UPDATE Box_File SET rid = '" + intPostID + "', del = '0'" +
                                              " WHERE del_group = @TempGuid";

                        // 檢查資料是否正確
                        if (Convert.ToInt64(dbCommand.ExecuteScalar()) <= 0)
                            throw new Exception("Transation Exception");

                        // v3.0
                        AddParameter("@TempGuid", strTempGuid);
                        SQLUtilities.ExecuteSQLDbEntity(strSql_temp2, dbCommand);

                        // Add to log
                        Logger.addLogAccess(_stringLocalizer["新增" + "檔號:" + intPostID + "</font>"],
                            Constant.intEventCms, dbCommand);

                        // 事務結束
                        transaction.Commit();

                        // The next form starts clean: ToId goes back to strCmsTableAll, and a new
                        // guid keeps later uploads in a separate group.
                        strMessage = _stringLocalizer["新增成功！"];
                        ToId = Constant.strCmsTableAll;
                        ToUser = "";
                        strPostTitle = "";
                        strPostContent = "";
                        isPublished = false;
                        isAllowComment = false;
                        strTempGuid = Guid.NewGuid().ToString();

                        return;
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
                    Logger.addLogException(e.Message, estr1 + estr99, Constant.intEventCms);
                    Logger.SaveLogException(e.ToString());

                    // The exception message replaces any earlier text and is wrapped below.
                    strMessage = e.Message;
                }
            }

            // For example, one validation fragment "X</li><li>" becomes
            // "<ul><li>X</li><li></li></ul>".
            strMessage = "<ul><li>" + strMessage + "</li></ul>";
        }

        #endregion
    }
}
