/*
 * Lists the teams the signed-in user created, manages or takes part in, and builds the HTML
 * fragments the team view renders. OnGet loads every matching team, newest first, into memory. It
 * counts them, cuts one page of PageSize rows into dtbTeam and builds the pager from CurrentPage
 * and TotalPages. The public helpers are called per row by the view. They return markup for
 * progress rows, action buttons and the workflow label, or delegate to shared OA_* lookups.
 */
using System.Data;
using System.Text;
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
    public class indexModel : EbPageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;

        /// <summary>
        /// Bound from the "pager" query value on GET; zero or negative values are treated as page 1
        /// when slicing.
        /// </summary>
        [BindProperty(Name = "pager", SupportsGet = true)]
        public long CurrentPage { get; set; }

        /// <summary>
        /// Ceiling division, so a partial last page still counts: 23 items at 10 per page gives (23
        /// + 9) / 10 = 3, and 0 items gives 0.
        /// </summary>
        public long TotalPages
        {
            get { return (TotalItems + PageSize - 1) / PageSize; }
        }

        public long TotalItems = 0L;
        public int PageSize = 10;
        public string strPager;

        public System.Data.DataTable dtbTeam;

        public String strMessage;
        private long lngViewId;

        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        public void OnGet()
        {
            // Both user joins are left joins, so a team whose creator or manager row is missing
            // still appears, with null names.
            var Query = (from tbl1 in _dbContext.Team
                                    join tbl2 in _dbContext.EBUsers on tbl1.Creator equals tbl2.Id into temp1
                                    from dataRow1 in temp1.DefaultIfEmpty()
                                    join tbl3 in _dbContext.EBUsers on tbl1.Manager equals tbl3.Id into temp2
                                    from dataRow2 in temp2.DefaultIfEmpty()
                                    where tbl1.EbDel == "F" &&
                                    (tbl1.Creator == ebSecurity.User.iD || tbl1.Manager == ebSecurity.User.iD || ("," + tbl1.Participators + ",").Contains("," + ebSecurity.User.iD.ToString() + ","))
                                    orderby tbl1.Id descending
                                    select new
                                    {
                                        eb_id = tbl1.Id,
                                        eb_subject = tbl1.Subject,
                                        eb_teamcontent = tbl1.TeamContent,
                                        eb_createby = tbl1.CreatedBy,
                                        eb_createby_fullname = dataRow1.Fullname,
                                        eb_createtime = tbl1.Createtime,
                                        eb_deptname = GetDeptNames(dataRow1.UserDeptId),
                                        eb_updatetime = tbl1.Modifiedtime,
                                        eb_manager = tbl1.Manager,
                                        eb_manager_fullname = dataRow2.Fullname
                                    });

            // The whole filtered list is materialised so the count and the page slice come from
            // the same snapshot.
            var teams = Query.ToList();

            TotalItems = teams.Count;

            // Page 3 at size 10 skips (3 - 1) * 10 = 20 rows and takes 10; CurrentPage 0 skips
            // nothing.
            dtbTeam = teams.Skip((int)((Math.Max(CurrentPage, 1L) - 1) * PageSize)).Take(PageSize).ToDataTable();

            strPager = BootPage(CurrentPage, TotalPages);
        }

        public string GetStatus(int status)
        {
            return OA_Get_Team_Status(status);
        }
        public string MakePercentImage(int completedPercent)
        {
            return OA_Get_Bar(completedPercent);
        }

        /// <summary>
        /// Returns one table row per live progress entry of the team. Each row repeats the same
        /// review credit.
        /// </summary>
        public string GetBar(string strTeamId)
        {
            long teamId;
            StringBuilder sb = new StringBuilder();
            string credit = "0";

            // An id that does not parse leaves teamId at 0, so the queries below simply match that
            // id.
            long.TryParse(strTeamId, out teamId);

            var progress = _dbContext.TeamProgress.Where(teamProgress => teamProgress.EbDel == "F" && teamProgress.TeamId == teamId);

            var teamReview = _dbContext.TeamReview.Where(teamReview => teamReview.EbDel == "F" && teamReview.TeamId == teamId).Select(a => new
            {
                Credit = a.Credit
            });

            // Credit defaults to "0" when the team has no live review. Otherwise it comes from the
            // first review row the database returns, with no ordering applied.
            if (teamReview.Any())
            {

                credit = teamReview.First().Credit.ToString();

            }



            var Progress = progress.ToList();
            foreach (var item in Progress)
            {
                // Title, remark and status are HTML-encoded because they are user text placed into
                // raw markup; numeric cells are written directly.
                sb.Append("<tr>" +
                    "<td><div style='display: -webkit-box;-webkit-line-clamp: 2;-webkit-box-orient: vertical;overflow: hidden;height: 100%;'>"
                    + System.Net.WebUtility.HtmlEncode(item.Title) + "</div></td>"
                    + "<td><div  style='display: -webkit-box;-webkit-line-clamp: 2;-webkit-box-orient: vertical;overflow: hidden;height: 100%;'>"
                    + System.Net.WebUtility.HtmlEncode(item.Remark) + "</div></td>"
                    + "<td>" + System.Net.WebUtility.HtmlEncode(item.Status) + "</td>"
                    + "<td>" + item.CompletedPercent + "%</td>"
                    + "<td>" + credit + "</td>"
                    + "<td>"
                    + "<div class='progress' style='height: 20px;'>"
                    + "<div class='progress-bar bg-success' role='progressbar' style='width: " + (item.CompletedPercent > 100 ? 100 : item.CompletedPercent) + "%;' aria-valuemin='0' aria-valuemax='100'>" + (item.CompletedPercent > 100 ? 100 : item.CompletedPercent) + "%</div>"
                    + "</div>"
                    + "</td>"
                    + "<td>" + ((DateTime)(item.Createdtime)).ToString("yyyy-MM-dd HH:mm:ss") + "</td>"
                    + "</tr>");
            }

            return sb.ToString();
        }
        public string GetAction(string teamId, string creator, string manager)
        {
            System.DateTime Now = System.DateTime.UtcNow.ToLocalTime();

            // Edit passes the team id and the current local year to KeyEdit; delete passes the id
            // and 0 to KeyDelete.
            return "<input type=\"button\" value=\"编辑\" class=\"btn btn-info btn-sm þöûïlt - info þöûïle -btn þöûïme -S þöûïcode -KeyEdit -1\" onclick=\"KeyEdit(" + teamId + ", " + Now.Year + ")\">"
                        + "<input type=\"button\" value=\"删除\" class=\"btn btn-danger btn-sm þöûïlt - danger þöûïle -btn þöûïme -S þöûïcode -KeyDelete -1\" onclick=\"KeyDelete(" + teamId + ", " + 0 + ") \">";
        }

        public string GetWorkflow(long teamId)
        {
            // The stage is fixed at "New", so the label and report link depend only on that value.
            string strStage = "New";

            string strResponse = "";

            strResponse = "<span class=\"label label-" + GetTheLabelStyleOfStage(strStage) + "\"> " + strStage + " </span>";

            // The report link is appended, after an empty paragraph, only when
            // GetSubmitReportsLink returns a non-empty string.
            if (GetSubmitReportsLink(strStage) != "")
            {
                strResponse += "<p></p>" + GetSubmitReportsLink(strStage);
            }

            return strResponse;
        }

        public static string GetDeptNames(string deptIds)
        {
            return OA_Get_Dept_Names_By_Ids(deptIds);
        }

        public string GetUserNames(string strTitle, string userIds)
        {
            return OA_Get_User_Names_By_Ids(strTitle, userIds);

        }
    }
}
