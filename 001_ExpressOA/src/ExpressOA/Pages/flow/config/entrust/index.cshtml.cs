/*
 * Lists delegation rules from FLOW_RULE, optionally filtered by a principal-name keyword and
 * sorted by newest start date first. OnGet loads every matching row, stores the row count in
 * TotalItems, and passes the table to the paging helper as page 1 of size 10000, leaving the
 * result in dtbFlowRule for the view. GetUserNames is a separate helper the view can call to turn
 * a comma-separated list of user ids into a display name.
 */
using System;
using System.Data;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace ExpressOA.Pages.flow.config.entrust
{
    [Authorize]
    public class indexModel : PageModel
    {
        private readonly Microsoft.Extensions.Localization.IStringLocalizer<indexModel> _stringLocalizer;
        /// <summary>
        /// Count of all rows matching the filter, taken before the paging helper runs.
        /// </summary>
        public long TotalItems = 0;
        public DataTable dtbFlowRule;
        public string strMessage = "";

        public indexModel(Microsoft.Extensions.Localization.IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        public void OnGet()
        {
            int intCount;
            // Single quotes are doubled so the keyword can sit inside a SQL string literal. If the
            // value is null, the ?. keeps it null, which is not equal to "", and concatenation
            // turns it into empty text, so the filter ends up as patterns such as '%%' that match
            // any non-null name.
            string strKeyword = Brasator.Web.FormValue.ValString(Request, "keyword")?.Replace("'", "''");
            string strSearch = "";
            if (strKeyword != "")
                strSearch = @" where (t1.PRINCIPAL_NAME like '" + strKeyword + @"' or t1.PRINCIPAL_NAME like '" + strKeyword + "%' or t1.PRINCIPAL_NAME like '%" + strKeyword + "%' or t1.PRINCIPAL_NAME like '%" + strKeyword + @"') ";
            string strOrder = @" order by t1.start_date desc ";

            string strField = "t1.rule_id,t1.principal,t1.principal_name, t1.prxoy,t1.proxy_name,t1.start_date,t1.end_date,t1.flow_id,t1.flow_name,t1.visit_user_id,t1.visit_user_name,t1.notice_type,t1.create_date";
            string strSql = @"select ";
            strSql = @"select " + strField + @" from FLOW_RULE t1 " + strSearch + strOrder;
            System.Data.DataTable dtbFlowRuleAll = DbHelperSQL.Query(strSql).Tables[0];

            intCount = dtbFlowRuleAll.Rows.Count;
            TotalItems = intCount;

            string strFieldColumn = "rule_id,PRINCIPAL,PRINCIPAL_NAME,PRXOY,PROXY_NAME,START_DATE,END_DATE,FLOW_ID,FLOW_NAME,VISIT_USER_ID,VISIT_USER_NAME,NOTICE_TYPE,CREATE_DATE";
            dtbFlowRule = Brasator.Data.PagingDataHelper.PagingDataTable(ref dtbFlowRuleAll, 1, 10000, strFieldColumn); // not pagination in current design
        }

        /// <summary>
        /// Looks up each id separately, with a new DatabaseOAEntities context per id. Only users
        /// that also have a UserAccount row with the same USER_NAME count, and ids with no match
        /// add nothing.
        /// </summary>
        public string GetUserNames(string userIds)
        {
            string userName = "";
            string s = "";
            string r;
            string s2;
            string[] arrUserIds = userIds.Split(',');
            for (int k = 0; k < arrUserIds.Length; k++)
            {
                ExpressOA.Base.DatabaseOAEntities db = new ExpressOA.Base.DatabaseOAEntities();
                var objAccount = from user in db.User
                                 join ua in db.UserAccount
                                 on user.USER_NAME equals ua.USER_NAME
                                 where user.USER_ID == arrUserIds[k]
                                 select user.USER_NAME;

                if (objAccount.Any())
                {
                    r = "";
                    s2 = "";
                    // The name gets a leading comma, loses its control characters, and is cut
                    // after that first comma and then after the first "&nbsp" (5 characters), so
                    // "Team&nbspAnn" becomes "Ann". An empty name is replaced by its id in
                    // brackets.
                    r += ",";
                    r += objAccount.First();
                    s = new string(r.Where(c => !char.IsControl(c)).ToArray());
                    int idx = s.IndexOf(",");
                    if (idx >= 0) s = s.Substring(idx + 1);
                    int cutIndex = s.IndexOf("&nbsp");
                    if (cutIndex >= 0) s = s.Substring(cutIndex + 5);

                    s2 += s;
                    if (objAccount.First() == "")
                        s2 += "[" + arrUserIds[k] + "]";
                    userName += s2 + ",";
                }

            }

            // Each appended entry ends with a comma, so the last split element is empty and Length
            // - 2 picks the last resolved name: "Ann,Bob," gives "Bob". If no id matched, the
            // split has one element and "" is returned. If the first entry came out empty, the
            // whole input list is returned in brackets.
            string[] arrUserName = userName.Split(',');
            if (arrUserName.Length > 1)
            {
                if (arrUserName[0] != "")
                    userName = arrUserName[arrUserName.Length - 2];
                else
                    userName = "[" + userIds + "]";
            }
            return userName;
        }
    }
}
