/*
 * Shows one team's header details and the merged history of its log entries, and saves new log
 * entries posted from the page. OnGet gets a client from BasePagePreamble, fills the header
 * fields, status list, upload GUID and log table, and passes the client to Final. OnPost saves an
 * entry using that GUID to attach uploaded files. It then sets isPost and runs OnGet again, which
 * opens its own client, so the page is rebuilt with fresh data. Every client-dependent step is
 * skipped when the preamble yields null.
 */
using System.Data;
using LorveRio.Security;
using ExpressOA.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Localization;
using Parameter = LorveRio.Security.Parameter;

namespace ExpressOA.Pages.office.team
{
    /// <summary>
    /// Posts to this page must carry a valid antiforgery token.
    /// </summary>
    [ValidateAntiForgeryToken]
    [Authorize]
    public class logModel : EbPageModel
    {
        private readonly IStringLocalizer<logModel> _stringLocalizer;

        /// <summary>
        /// Bound from "id" on both GET and POST, so the post saves to the team the page was opened
        /// for.
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intTeamId { get; set; }

        [BindProperty]
        public List<SelectListItem> listProgress { get; set; }

        [BindProperty]
        public string strProgress { get; set; }

        [BindProperty]
        public String strLogContent { get; set; }

        private long lngLogId;
        public String strName;
        public String strPercent;
        public String strDeptName;
        public String strCreatorName;
        public String strCreateDate;
        public String strLastProgress;
        public long TotalItems = 0L;
        public System.Data.DataTable dtbLog;
        private List<SelectListItem> listStatus;
        private String strLogProgress;
        private String strLogBody;
        private String strLogSubject;
        public long intMaxFileSize = 0L;
        public string strAttachMaxSize;

        /// <summary>
        /// Issued by OnGet and posted back, so OnPost can move files that were uploaded under this
        /// GUID onto the saved entry.
        /// </summary>
        [BindProperty]
        public string strTempGuid { get; set; } 

        /// <summary>
        /// Set only after a post has been handled, before OnGet rebuilds the page.
        /// </summary>
        public bool isPost = false;
        public string strMessage = "";
        
        public string strStorageError = "";

        public logModel(IStringLocalizer<logModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        public void OnGet()
        {
            EBClient ebClient = null;
            ebClient = BasePagePreamble(ebClient);

            if (ebClient != null) Page_IsAdmin(ebClient);
            strStorageError = Get_Storage_Error(ref ebClient);

            // Only the first row is used, and CompletedPercent is the constant 0, so the header
            // bar is always built for 0%.
            var Query = from tbl1 in _dbContext.Team
                        join tbl2 in _dbContext.EBUsers on tbl1.Creator equals tbl2.Id into temp1
                        from dataRow1 in temp1.DefaultIfEmpty()
                        join tbl3 in _dbContext.EBUsers on tbl1.Manager equals tbl3.Id into temp2
                        from dataRow2 in temp2.DefaultIfEmpty()
                        where tbl1.EbDel == "F" && tbl1.Id == intTeamId
                        orderby tbl1.Id descending
                        select new
                        {
                            Title = tbl1.Subject,
                            CompletedPercent = 0,
                            UserDeptId = dataRow1.UserDeptId,
                            CreatorFullName = dataRow1.Fullname,
                            CreatedTime = tbl1.Createdtime,
                            UpdatedDateTime = tbl1.Modifiedtime,
                        };

            var teams = Query.Take(1).ToList();

            foreach (var team in teams)
            {
                strName = team.Title;
                string strCompletedPercent = team.CompletedPercent.ToString();
                strPercent = MakePercentImage(Int32.Parse(strCompletedPercent));
                strDeptName = GetDeptNames(team.UserDeptId);
                strCreatorName = team.CreatorFullName;
                strCreateDate = ((DateTime)team.CreatedTime).ToString("yyyy-MM-dd");


                //updatetime
                if (team.UpdatedDateTime != null)
                {
                    TimeSpan gfg = (TimeSpan)(DateTime.Now - team.UpdatedDateTime);
                    string remainingTime = TimeSpanToString(gfg);

                    strLastProgress = remainingTime + " ago";
                }
                else
                {
                    TimeSpan gfg = (TimeSpan)(DateTime.Now - team.CreatedTime);
                    string remainingTime = TimeSpanToString(gfg);

                    strLastProgress = remainingTime + " ago";
                }
            }

            // Without a client the list stays empty. Each status row's first column serves as both
            // value and text.
            listStatus = new List<SelectListItem>();

            if (ebClient != null)
            {

                IDataReader dataReader = GetStatusQueryResult(ref ebClient);
                while (dataReader.Read())
                {
                    listStatus.Add(new SelectListItem() { Value = dataReader.GetString(0), Text = dataReader.GetString(0) });
                }
            }

            // A fresh GUID is issued on every GET, including the one that follows a post, so the
            // next upload starts a new group.
            strTempGuid = Get_GUID();

            // Live log entries join their author for name and department, while done-log entries
            // below carry that text in their own columns.
            var queryLog = from tbl1 in _dbContext.TeamLog
                          join tbl2 in _dbContext.EBUsers on tbl1.CreatedBy equals tbl2.Id into temp1
                          from dataRow1 in temp1.DefaultIfEmpty()
                          where tbl1.EbDel == "F" &&
                          tbl1.TeamId == intTeamId
                          orderby tbl1.Id descending
                          select new
                          {
                              eb_id = tbl1.Id,
                              eb_progress = tbl1.Progress,
                              eb_log = tbl1.TeamLog1,
                              eb_deptname = GetDeptNames(dataRow1.UserDeptId),
                              eb_createby_fullname = dataRow1.Fullname,
                              eb_createtime = tbl1.Createtime
                          };


            var queryDoneLog = from tbl1 in _dbContext.TeamDoneLog
                               where tbl1.EbDel == "F" &&
                               tbl1.TeamId == intTeamId
                               orderby tbl1.Id descending
                               select new
                               {
                                   eb_id = tbl1.Id,
                                   eb_progress = tbl1.Progress,
                                   eb_log = tbl1.TeamLog,
                                   eb_deptname = tbl1.DoneDept,
                                   eb_createby_fullname = tbl1.DoneCreator,
                                   eb_createtime = tbl1.DoneTime
                               };



            // Both projections have identical member names and types, so they share one anonymous
            // type. Union then drops rows whose six values all match. The merged list is re-sorted
            // by id, so entries from both tables interleave by id.
            var logs = queryDoneLog.AsEnumerable().Union(queryLog).OrderByDescending(_ => _.eb_id).ToList();
            var datatemp = logs.ToDataTable();
            dtbLog = datatemp;

            // TotalItems stays 0 when there are no entries.
            if (dtbLog.Rows.Count > 0)
            {
                TotalItems = dtbLog.Rows.Count;
            }

            if (ebClient != null)
            {
                (_, intMaxFileSize) = GetStorageData(ref ebClient, "attach_maxsize", "100000", "aws_1");

                if (intMaxFileSize > 0)
                {
                    // The value is treated as bytes and integer-divided by 1,000,000. So
                    // 25,000,000 shows "(Max. 25MB)", and anything under 1,000,000 shows "(Max.
                    // 0MB)".
                    strAttachMaxSize = "(Max. " + (intMaxFileSize / 1000000) + "MB)";
                }
            }

            // Final receives the client opened at the top, null included.
            Final(ebClient);
        }

        /// <summary>
        /// The save needs a client, non-blank content and a live team with this id. Otherwise
        /// nothing is written and strMessage stays empty.
        /// </summary>
        public void OnPost()
        {
            EBClient ebClient = null;

            try
            {
                ebClient = BasePagePreamble(ebClient);

                if (ebClient != null) Page_IsAdmin(ebClient);
                strStorageError = Get_Storage_Error(ref ebClient);

                // Save the log entry (with the files uploaded under the temp guid) to an existing team
                if (ebClient != null && !string.IsNullOrWhiteSpace(strLogContent) && _dbContext.Team.Any(team => team.Id == intTeamId && team.EbDel == "F"))
                {
                    // A missing progress value is stored as "". Files uploaded under strTempGuid
                    // are moved to "team", and the value MoveTempFiles returns becomes the entry's
                    // AttachmentId.
                    _dbContext.TeamLog.Add(new TeamLog { TeamId = intTeamId, Progress = strProgress ?? "", TeamLog1 = strLogContent, CreatedBy = ebClient.UserId, Createtime = DateTime.Now, AttachmentId = CommonBusiness.MoveTempFiles(strTempGuid, "team"), EbDel = "F" });
                    _dbContext.SaveChanges();
                    strMessage = "The log has been saved.";
                }
            }
            catch (Exception ex)
            {
                // Any failure in the preamble or the save becomes the page message instead of
                // propagating, and Final still runs in the finally block.
                strMessage = Validation_Error(ex, Request);
            }
            finally
            {
                Final(ebClient);
            }

            isPost = true;
            // OnGet re-reads the team and logs, so a saved entry shows at once alongside the
            // status message.
            OnGet();
        }

        /// <summary>
        /// Opens its own client per call and returns the file parameter string for the given
        /// attachment id.
        /// </summary>
        public string Display(string attachmentId)
        {
            EBClient ebClient = null;
            ebClient = BasePagePreamble(ebClient);

            return Get_File_Parameter(ref ebClient, attachmentId);
        }
    }
}
