/*
 * Shows the file list of one team and attaches newly uploaded files to it. The GET handler checks
 * workflow-group permission, reads the team title, creator and dates through the Entity Framework
 * context, and loads the team's live attachments into a DataTable for the view. The POST handler
 * moves files uploaded under the temporary key to the team, then reruns the GET handler to rebuild
 * the page.
 */
using System.Data;
using LorveRio.Security;
using ExpressOA.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Localization;
using Microsoft.EntityFrameworkCore;
using Parameter = LorveRio.Security.Parameter;

namespace ExpressOA.Pages.office.team
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class fileModel : EbPageModel
    {
        private readonly IStringLocalizer<fileModel> _stringLocalizer;

        /// <summary>
        /// Team id from the "id" value, also bound on GET; it scopes the permission check, the team
        /// query and the file list.
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intTeamId { get; set; }

        [BindProperty]
        public string strTempGuid { get; set; }

        public String strName;
        public String strPercent;
        public String strDeptName;
        public String strCreatorName;
        public String strCreateDate;
        public String strLastProgress;
        /// <summary>
        /// Number of attachment rows listed; stays 0 when the team has none.
        /// </summary>
        public long TotalItems = 0L;
        public System.Data.DataTable dtbFiles;
        private long lngFileId;
        private String strFileName;

        public long intMaxFileSize = 0L;
        public string strAttachMaxSize;
        public bool isPost = false;
        public string strMessage = "";
        
        public string strStorageError = "";

        public fileModel(IStringLocalizer<fileModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// Without workflow-group membership, strMessage holds a script that shows an alert and
        /// goes back one page, and nothing is loaded.
        /// </summary>
        public void OnGet()
        {
            if (!VDMS.Workflow.Library.RequestPermission.isInWorkflowGroup(intTeamId, HttpContext))
            {
                strMessage = "<script>alert(\"您没有此权限！\");history.go(-1);</script>";
                return;
            }
            EBClient ebClient = null;
            ebClient = BasePagePreamble(ebClient);

            if (ebClient != null) Page_IsAdmin(ebClient);
            strStorageError = Get_Storage_Error(ref ebClient);

            // Left joins to the user table for creator and manager keep the team even when a user
            // row is missing; only the creator's department and name are used. CompletedPercent is
            // the constant 0, so the percent image is always built from 0.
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
                            CreatedTme = tbl1.Createdtime,
                            UpdatedDateTime = tbl1.Modifiedtime
                        };

            // Take(1) limits the loop to at most one team; with no match, every display field
            // stays null.
            var teams = Query.Take(1).ToList();

            foreach (var team in teams)
            {
                strName = team.Title;
                string strCompletedPercent = team.CompletedPercent.ToString();
                strPercent = MakePercentImage(Int32.Parse(strCompletedPercent));
                strDeptName = GetDeptNames(team.UserDeptId);
                strCreatorName = team.CreatorFullName;
                // The creation date is shown in yyyy-MM-dd form.
                strCreateDate = ((DateTime)team.CreatedTme).ToString("yyyy-MM-dd");


                //updatetime
                if (team.UpdatedDateTime != null)
                {
                    // Elapsed time since the last modification, or since creation when there is
                    // none, is rendered by TimeSpanToString followed by " ago".
                    TimeSpan gfg = (TimeSpan)(DateTime.Now - team.UpdatedDateTime);
                    string remainingTime = TimeSpanToString(gfg);

                    strLastProgress = remainingTime + " ago";
                }
                else
                {
                    TimeSpan gfg = (TimeSpan)(DateTime.Now - team.CreatedTme);
                    string remainingTime = TimeSpanToString(gfg);

                    strLastProgress = remainingTime + " ago";
                }
            }

            // A fresh temporary key is issued on every load, including the reload after a post.
            strTempGuid = Get_GUID();

            // Only live rows with table name "Team" for this team are listed, newest first.
            var QueryFiles = from tbl1 in _dbContext.Attach
                             where tbl1.TeamId == intTeamId &&
                             tbl1.EbDel == "F" &&
                             tbl1.TblName == "Team"
                             orderby tbl1.CreateTime descending
                             select new
                             {
                                 eb_file_id = tbl1.FileId,
                                 eb_filepath = tbl1.FilePath,
                                 eb_dirpath = tbl1.DirPath,
                                 eb_filetype = tbl1.FileType,
                                 eb_filesize = tbl1.FileSize,
                                 eb_createby = tbl1.CreatedBy,
                                 eb_createtime = tbl1.CreateTime,
                                 eb_signin = tbl1.SignIn
                             };

            var temp = QueryFiles.ToList();

            dtbFiles = temp.ToDataTable();

            if (dtbFiles.Rows.Count > 0)
            {

                TotalItems = dtbFiles.Rows.Count;
            }

            if (ebClient != null)
            {
                (_, intMaxFileSize) = GetStorageData(ref ebClient, "attach_maxsize", "100000", "aws_1");

                if (intMaxFileSize > 0)
                {
                    strAttachMaxSize = "(Max. " + (intMaxFileSize / 1000000) + "MB)";
                }
            }

            Final(ebClient);
        }

        /// <summary>
        /// Only rows whose sign_in equals the current user's NameIdentifier claim are moved, so
        /// uploads by other users under the same key are left alone. Afterwards isPost is set and
        /// OnGet reruns, which also reapplies the permission check.
        /// </summary>
        public void OnPost()
        {
            EBClient ebClient = null;
            try
            {
                ebClient = BasePagePreamble(ebClient);

                // Add the files uploaded under the temp guid to the team's files
                if (ebClient != null && !string.IsNullOrEmpty(strTempGuid))
                {
                    ExecuteNonQuery(ref ebClient, "update attach set tbl_id = @teamId where tbl_name = 'Team' and file_guid = @fileGuid and sign_in = @userId",
                        new Parameter("teamId", EbDataTypes.Int32, intTeamId),
                        new Parameter("fileGuid", EbDataTypes.Text, strTempGuid),
                        new Parameter("userId", EbDataTypes.Text, User.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)?.Value));
                }
            }
            catch (Exception ex)
            {
                strMessage = Validation_Error(ex, Request);
            }
            finally
            {
                Final(ebClient);
            }

            isPost = true;
            OnGet();
        }

        /// <summary>
        /// Opens a client and returns Get_File_Parameter's text for the given file key.
        /// </summary>
        public string Display(string strFileGuid)
        {
            EBClient ebClient = null;
            ebClient = BasePagePreamble(ebClient);

            return Get_File_Parameter(ref ebClient, strFileGuid);
        }
    }
}
