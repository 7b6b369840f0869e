/*
 * Lets a flow manager remove the run records of one flow type, either those created between two
 * dates or all of them. OnGet checks the caller's flow rights, loads the flow name, fills default
 * dates, stores the chosen flow and sort in year-long cookies, and sends anyone who is not a
 * manager of the flow to /v4/sys_msg?id=1. OnPostDeleteData and OnPostEmptyData each look the flow
 * up again and require right 406. They then collect the matching run ids, hand each one to
 * Documents.WriteLogDeletedFlowRun and report the count in strMessage. Nothing is kept between
 * requests except the cookies, and each handler works from the bound flow_id.
 */
using Microsoft.AspNetCore.Authorization;using Microsoft.AspNetCore.Mvc;using Microsoft.AspNetCore.Mvc.RazorPages;using ExpressOA.Base;using Microsoft.Extensions.Localization;using ExpressOA.Code;using System.Data;namespace ExpressOA.Pages.flow.type;[Authorize]
public class type_dataModel(IStringLocalizer<type_dataModel> stringLocalizer) : PageModel
{
    private readonly IStringLocalizer<type_dataModel> _stringLocalizer = stringLocalizer;
    /// <summary>
    /// Filled from oa_flow_type.flow_name; every handler treats an empty value as an unknown flow
    /// id and stops with message1 + id + message2.
    /// </summary>
    public string strFlowName = "";
    /// <summary>
    /// Bound from the flow_id key on GET and POST; it stays 0 when the key is missing, and the
    /// queries then look up flow_id=0.
    /// </summary>
    [BindProperty(Name = "flow_id", SupportsGet = true)]public int intFlowId { get; set; }
    public string? strSortId { get; set; }
    /// <summary>
    /// Bound on POST only, because SupportsGet is not set. On GET both dates start null and OnGet
    /// fills the defaults, while OnPostDeleteData fills them only when the form leaves them empty
    /// or out.
    /// </summary>
    [BindProperty]public string? strBeginDate { get; set; }
    [BindProperty]public string? strEndDate { get; set; }
    /// <summary>
    /// Text the page shows; the two delete handlers wrap their result in a span element, the other
    /// paths leave it plain.
    /// </summary>
    public string strMessage = "";
    public void OnGet()
    {
        // intIsManager stays 0 unless the manager test further down sets it to 1, and only 1 lets
        // OnGet finish without a redirect.
        int intIsManager = 0;string? strUserId = Basis.CookieUserId;try
        {

            //检查权限
            if (Request.Cookies["UserPrivFlow"] == null || Request.Cookies["UserPrivFlow"].Trim() == "")
            {
                // With no UserPrivFlow cookie the rights come from the database alone:
                // oa_system_right must hold a row for this user whose comma-wrapped right_code
                // contains ,402, or ,404,. Doubling single quotes keeps the user id inside the SQL
                // literal.
                if (QuickSQL.ReadFieldValue("SELECT COUNT(*) FROM oa_system_right WHERE user_id='" + (strUserId ?? "").Replace("'", "''") + "' AND (instr(right_code,',402,')>0 OR instr(right_code,',404,')>0)", 0) == 0)
                {
                    // Validation.Proving gets the UserLib cookie and the no_priv page; only a
                    // false result ends the handler here, while a true result lets the request go
                    // on.
                    if (Validation.Proving(Request.Cookies["UserLib"] ?? "", this, "a/no_priv.aspx", false) == false)
                    {
                        return;
                    }
                }
            }
            else if ((Request.Cookies["UserPrivFlow"].IndexOf(",402,") < 0 && Request.Cookies["UserPrivFlow"].IndexOf(",404,") < 0) || QuickSQL.ReadFieldValue("SELECT COUNT(*) FROM oa_system_right WHERE user_id='" + (strUserId ?? "").Replace("'", "''") + "' AND (instr(right_code,',402,')>0 OR instr(right_code,',404,')>0)", 0) == 0)
            {
                // With the cookie present, both the cookie and the database must show 402 or 404;
                // a gap in either one leads to the same Proving check.
                if (Validation.Proving(Request.Cookies["UserLib"] ?? "", this, "a/no_priv.aspx", false) == false)
                {
                    return;
                }
            }

            //读取流程相关信息
            this.strFlowName = QuickSQL.ReadFieldValue("SELECT flow_name FROM oa_flow_type WHERE flow_id=" + this.intFlowId);
            // An empty flow name means the id has no row, so the handler stops before any cookie
            // is written.
            if (this.strFlowName == "")
            {
                strMessage = this._stringLocalizer["flow.data.message1"] + this.intFlowId.ToString()+ this._stringLocalizer["flow.data.message2"];
                return;
            }
            // flow_manager_id holds ids wrapped in commas, and the test looks for ,id, so that one
            // id cannot match inside another: ,3,12, matches user 12 but not user 1. A ,406, entry
            // in the UserPrivFlow cookie also sets manager status.
            string strManagerIds = QuickSQL.ReadFieldValue("SELECT flow_manager_id FROM oa_flow_type WHERE flow_id=" + this.intFlowId);
            if (strManagerIds.IndexOf("," + strUserId + ",") >= 0 || (Request.Cookies["UserPrivFlow"] + "").IndexOf(",406,") >= 0)
            {
                intIsManager = 1;
            }

            //初始化
            if (this.strEndDate == null)
            {
                // The end date defaults to the current time as formatted by Expression.RenderNow.
                this.strEndDate = Expression.RenderNow(DateTime.Now, true);
            }
            if (this.strBeginDate == null)
            {
                // The start date defaults to a value Expression.DateAdd derives from the same
                // current time, with the unit yyyy-MM and the offset -400.
                this.strBeginDate = Expression.DateAdd(Expression.RenderNow(DateTime.Now, true), "yyyy-MM", -400);
            }

            //检查流程是否存在
            if (this.intFlowId != 0 && QuickSQL.ReadFieldValue("SELECT COUNT(*) FROM oa_flow_type WHERE flow_id=" + this.intFlowId, 0) == 0)
            {
                strMessage = this._stringLocalizer["flow.data.message1"] + this.intFlowId.ToString()+ this._stringLocalizer["flow.data.message2"];
                return;
            }

            //流程排序级记入Cookie（便于软件跳转后能够返回到初始位置）
            if (this.strSortId != null && this.intFlowId != 0)
            {
                // A sort id with a dot is split. With exactly two parts, the cookie stores the
                // second and strSortId keeps the first, so 5.12 stores 12 and leaves 5. With more
                // parts, such as 5.12.3, the cookie and strSortId both get 5.
                if (this.strSortId.IndexOf(".") >= 0)
                {
                    var arrSortId = this.strSortId.Split('.');
                    if (arrSortId.Length == 2)
                    {
                        // 60*60*24*365 = 31,536,000 seconds, so the cookie lasts a year.
                        Response.Cookies.Append("SelectedFlowSortSort", arrSortId[1], new CookieOptions
                        {
                            MaxAge = TimeSpan.FromSeconds(60 * 60 * 24 * 365)
                        });
                    }
                    else
                    {
                        Response.Cookies.Append("SelectedFlowSortSort", arrSortId[0], new CookieOptions
                        {
                            MaxAge = TimeSpan.FromSeconds(60 * 60 * 24 * 365)
                        });
                    }
                    this.strSortId = arrSortId[0];
                }
                else
                {
                    Response.Cookies.Append("SelectedFlowSortSort", this.strSortId, new CookieOptions
                    {
                        MaxAge = TimeSpan.FromSeconds(60 * 60 * 24 * 365)
                    });
                }
            }
            // SelectedFlowId is written before the manager test, so a caller who is redirected
            // still carries this flow id in the cookie.
            Response.Cookies.Append("SelectedFlowId", this.intFlowId.ToString(), new CookieOptions
            {
                MaxAge = TimeSpan.FromSeconds(60 * 60 * 24 * 365)
            });

            this.strMessage = "";
            // Only a manager (intIsManager 1) stays on the page; every other value redirects, with
            // strMessage already cleared.
            switch (intIsManager)
            {
                case 1:
                    break;
                default:
                    Response.Redirect("/v4/sys_msg?id=1");
                    return;
            }

            //结束

        }
        catch (Exception ex)
        {
            // Any exception is reported by writing the localized prefix, the exception message and
            // the suffix straight into the response body.
            Response.WriteAsync(this._stringLocalizer["ateglobal.minimal.openapplication.alter.debug1"] + ex.Message + this._stringLocalizer["ateglobal.minimal.openapplication.alter.debug2"]);
            return;
        }
    }
    /// <summary>
    /// Counts the runs of the flow whose create_time lies between strBeginDate and strEndDate, both
    /// ends included. It then passes each run id, with the acting user, to
    /// Documents.WriteLogDeletedFlowRun.
    /// </summary>
    public void OnPostDeleteData()
    {
        string? strUserId = Basis.CookieUserId;try
        {

            //读取流程相关信息
            this.strFlowName = QuickSQL.ReadFieldValue("SELECT flow_name FROM oa_flow_type WHERE flow_id=" + this.intFlowId);
            if (this.strFlowName == "")
            {
                strMessage = this._stringLocalizer["flow.data.message1"] + this.intFlowId.ToString() + this._stringLocalizer["flow.data.message2"];
                return;
            }
            string strManagerIds = QuickSQL.ReadFieldValue("SELECT flow_manager_id FROM oa_flow_type WHERE flow_id=" + this.intFlowId);
            bool blnHasRight = QuickSQL.ReadFieldValue("SELECT COUNT(*) FROM oa_system_right WHERE user_id='" + (strUserId ?? "").Replace("'", "''") + "' AND (instr(right_code,',406,')>0)", 0) > 0;
            // The caller must be listed in flow_manager_id (as ,id,) or hold right 406 in
            // oa_system_right; otherwise the handler stops with message3.
            if (!(strManagerIds.IndexOf("," + strUserId + ",") >= 0 || blnHasRight))
            {
                strMessage = this._stringLocalizer["flow.data.message3"];
                return;
            }

            //检查权限
            if (Request.Cookies["UserPrivFlow"] == null || Request.Cookies["UserPrivFlow"].Trim() == "")
            {
                // Without a UserPrivFlow cookie this repeats the 406 query, and with a cookie
                // blnHasRight from above decides. In both branches the database 406 right is
                // therefore required, and a listed manager without it is refused with message4.
                if (QuickSQL.ReadFieldValue("SELECT COUNT(*) FROM oa_system_right WHERE user_id='" + (strUserId ?? "").Replace("'", "''") + "' AND (instr(right_code,',406,')>0)", 0) == 0)
                {
                    strMessage = this._stringLocalizer["flow.data.message4"];
                    return;
                }
            }
            else if (!blnHasRight)
            {
                strMessage = this._stringLocalizer["flow.data.message4"];
                return;
            }

            //初始化
            if (this.strEndDate == null)
            {
                this.strEndDate = Expression.RenderNow(DateTime.Now, true);
            }
            if (this.strBeginDate == null)
            {
                this.strBeginDate = Expression.DateAdd(Expression.RenderNow(DateTime.Now, true), "yyyy-MM", -400);
            }

            //删除数据
            int intTotal = QuickSQL.ReadFieldValue("SELECT COUNT(*) FROM oa_flow_run WHERE flow_id=" + this.intFlowId + " AND create_time>='" + this.strBeginDate.Replace("'", "''") + "' AND create_time<='" + this.strEndDate.Replace("'", "''") + "'", 0);
            int intFailed = 0;
            List<int> listRunId = new List<int>();
            // Ids are copied into listRunId before the first WriteLogDeletedFlowRun call, so the
            // loop below works on a fixed list; an empty or missing result leaves the failure
            // count at 0.
            DataSet dtsRun = QuickSQL.ReadDataSet("SELECT run_id FROM oa_flow_run WHERE flow_id=" + this.intFlowId + " AND create_time>='" + this.strBeginDate.Replace("'", "''") + "' AND create_time<='" + this.strEndDate.Replace("'", "''") + "'");
            if (dtsRun != null && dtsRun.Tables.Count > 0 && dtsRun.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow dtrRun in dtsRun.Tables[0].Rows)
                {
                    listRunId.Add(Convert.ToInt32(dtrRun[0]));
                }
                foreach (int intRunId in listRunId)
                {
                    // A return of 0 counts as a failure; any other value counts as done.
                    if (Documents.WriteLogDeletedFlowRun(intRunId, strUserId ?? "") == 0)
                    {
                        intFailed = intFailed + 1;
                    }
                }
            }
            // Example: 10 runs of which 2 return 0 give message5 + 10 + message2, followed by
            // message6 + 2 + message7.
            strMessage = this._stringLocalizer["flow.data.message5"] + intTotal.ToString()+ this._stringLocalizer["flow.data.message2"] ;
            if (intFailed > 0)
            {
                strMessage = strMessage + this._stringLocalizer["flow.data.message6"].ToString()  +  intFailed.ToString() +  this._stringLocalizer["flow.data.message7"];
            }
            strMessage = "<span>" + strMessage + "</span>";

            Response.Cookies.Append("SelectedFlowId", this.intFlowId.ToString(), new CookieOptions
            {
                MaxAge = TimeSpan.FromSeconds(60 * 60 * 24 * 365)
            });

        }
        catch (Exception ex)
        {
            Response.WriteAsync(this._stringLocalizer["ateglobal.minimal.openapplication.alter.debug1"] + ex.Message + this._stringLocalizer["ateglobal.minimal.openapplication.alter.debug2"]);
            return;
        }
    }
    /// <summary>
    /// Same checks and loop as OnPostDeleteData, but without a date filter: every run of the flow
    /// is counted and handed to WriteLogDeletedFlowRun, and the dates are neither read nor
    /// defaulted.
    /// </summary>
    public void OnPostEmptyData()
    {
        string? strUserId = Basis.CookieUserId;try
        {

            //读取流程相关信息
            this.strFlowName = QuickSQL.ReadFieldValue("SELECT flow_name FROM oa_flow_type WHERE flow_id=" + this.intFlowId);
            if (this.strFlowName == "")
            {
                strMessage = this._stringLocalizer["flow.data.message1"] + this.intFlowId.ToString() + this._stringLocalizer["flow.data.message2"];
                return;
            }
            string strManagerIds = QuickSQL.ReadFieldValue("SELECT flow_manager_id FROM oa_flow_type WHERE flow_id=" + this.intFlowId);
            bool blnHasRight = QuickSQL.ReadFieldValue("SELECT COUNT(*) FROM oa_system_right WHERE user_id='" + (strUserId ?? "").Replace("'", "''") + "' AND (instr(right_code,',406,')>0)", 0) > 0;
            if (!(strManagerIds.IndexOf("," + strUserId + ",") >= 0 || blnHasRight))
            {
                strMessage = this._stringLocalizer["flow.data.message3"];
                return;
            }

            //检查权限
            if (Request.Cookies["UserPrivFlow"] == null || Request.Cookies["UserPrivFlow"].Trim() == "")
            {
                if (QuickSQL.ReadFieldValue("SELECT COUNT(*) FROM oa_system_right WHERE user_id='" + (strUserId ?? "").Replace("'", "''") + "' AND (instr(right_code,',406,')>0)", 0) == 0)
                {
                    strMessage = this._stringLocalizer["flow.data.message4"];
                    return;
                }
            }
            else if (!blnHasRight)
            {
                strMessage = this._stringLocalizer["flow.data.message4"];
                return;
            }

            //删除数据
            int intTotal = QuickSQL.ReadFieldValue("SELECT COUNT(*) FROM oa_flow_run WHERE flow_id=" + this.intFlowId, 0);
            int intFailed = 0;
            List<int> listRunId = new List<int>();
            DataSet dtsRun = QuickSQL.ReadDataSet("SELECT run_id FROM oa_flow_run WHERE flow_id=" + this.intFlowId);
            if (dtsRun != null && dtsRun.Tables.Count > 0 && dtsRun.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow dtrRun in dtsRun.Tables[0].Rows)
                {
                    listRunId.Add(Convert.ToInt32(dtrRun[0]));
                }
                foreach (int intRunId in listRunId)
                {
                    if (Documents.WriteLogDeletedFlowRun(intRunId, strUserId ?? "") == 0)
                    {
                        intFailed = intFailed + 1;
                    }
                }
            }
            strMessage = this._stringLocalizer["flow.data.message5"] + intTotal.ToString() + this._stringLocalizer["flow.data.message2"] ;
            if (intFailed > 0)
            {
                strMessage = strMessage + this._stringLocalizer["flow.data.message6"] + intFailed.ToString() + this._stringLocalizer["flow.data.message7"];
            }
            strMessage = "<span>" + strMessage + "</span>";

            Response.Cookies.Append("SelectedFlowId", this.intFlowId.ToString(), new CookieOptions
            {
                MaxAge = TimeSpan.FromSeconds(60 * 60 * 24 * 365)
            });

        }
        catch (Exception ex)
        {
            Response.WriteAsync(this._stringLocalizer["ateglobal.minimal.openapplication.alter.debug1"] + ex.Message + this._stringLocalizer["ateglobal.minimal.openapplication.alter.debug2"]);
            return;
        }
    }
}
