/*
 * Handles a POST that deletes either a flow type with its dependent records, or a flow sort, after
 * a permission check. The check reads the UserPrivFlow cookie and the oa_system_right table for
 * right code 402 or 404; when these do not grant it, Validation.Proving decides whether to stop. A
 * nonzero flow_id takes priority, and its deletion is refused while any oa_flow_run row references
 * that flow. With flow_id zero and sort_id nonzero, the sort is removed only if no flow type still
 * uses it. Results go to strMessage, and exceptions are written to the response.
 */
using ExpressOA.Base;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.flow.type;

[Authorize]
public class type_deleteModel(IStringLocalizer<type_deleteModel> stringLocalizer) : PageModel
{
    private readonly IStringLocalizer<type_deleteModel> _stringLocalizer = stringLocalizer;
    [BindProperty(Name = "flow_id", SupportsGet = true)]
    public int intFlowId { set; get; }
    [BindProperty(Name = "sort_id", SupportsGet = true)]
    public int intSortId { set; get; }
    public string strMessage = "";
    public void OnPost()
    {
        // strUserId may be null; the queries below use an empty string in its place and double any
        // single quotes inside the literal.
        string? strUserId = Basis.CookieUserId;try
        {

            //检查权限
            if (Request.Cookies["UserPrivFlow"] == null || Request.Cookies["UserPrivFlow"].Trim() == "")
            {
                // With no cookie, the database alone decides: a zero count of rows holding either
                // code leads to Validation.Proving, and a false result from it ends the request.
                if (QuickSQL.ReadFieldValue("SELECT COUNT(*) FROM oa_system_right WHERE user_id='" + (strUserId ?? "").Replace("'", "''") + "' AND (instr(right_code,',402,')>0 OR instr(right_code,',404,')>0)", 0) == 0)
                {
                    if (Validation.Proving(Request.Cookies["UserLib"] ?? "", this, "a/no_priv.aspx", false) == false)
                    {
                        return;
                    }
                }
            }
            else if ((Request.Cookies["UserPrivFlow"].IndexOf(",402,") < 0 && Request.Cookies["UserPrivFlow"].IndexOf(",404,") < 0) || QuickSQL.ReadFieldValue("SELECT COUNT(*) FROM oa_system_right WHERE user_id='" + (strUserId ?? "").Replace("'", "''") + "' AND (instr(right_code,',402,')>0 OR instr(right_code,',404,')>0)", 0) == 0)
            {
                // With a cookie present, both the cookie text and a database row must carry one of
                // the codes; failing either one falls back to Validation.Proving.
                if (Validation.Proving(Request.Cookies["UserLib"] ?? "", this, "a/no_priv.aspx", false) == false)
                {
                    return;
                }
            }

            //发起动作
            if (this.intFlowId != 0)
            {
                // Any run row for this flow stops the request before anything is deleted, so all
                // tables stay untouched.
                if (QuickSQL.ReadFieldValue("SELECT COUNT(*) FROM oa_flow_run WHERE flow_id=" + this.intFlowId, 0) != 0)
                {
                    strMessage = this._stringLocalizer["flow.data.message10"];
                    return;
                }
                // Child rows are removed first and the oa_flow_type row last; each statement runs
                // on its own, so an exception midway leaves the earlier deletions in place.
                QuickSQL.ExecuteSqlNonQuery("DELETE FROM oa_flow_rule WHERE flow_id=" + this.intFlowId);
                QuickSQL.ExecuteSqlNonQuery("DELETE FROM oa_flow_process_stop WHERE flow_id=" + this.intFlowId);
                QuickSQL.ExecuteSqlNonQuery("DELETE FROM oa_flow_comment_model WHERE flow_id=" + this.intFlowId);
                QuickSQL.ExecuteSqlNonQuery("DELETE FROM oa_flow_print_template WHERE flow_id=" + this.intFlowId);
                QuickSQL.ExecuteSqlNonQuery("DELETE FROM oa_flow_option_remember WHERE flow_id=" + this.intFlowId);
                QuickSQL.ExecuteSqlNonQuery("DELETE FROM oa_flow_preset WHERE flow_id=" + this.intFlowId);
                // AND binds tighter than OR, so for flow 7 this removes flow_7.js from either the
                // ximeta or the ximeta_proactive folder.
                QuickSQL.ExecuteSqlNonQuery("DELETE FROM oa_flow_flowfile_help WHERE folder_name='ximeta' AND file_name='flow_" + this.intFlowId + ".js' OR folder_name='ximeta_proactive' AND file_name='flow_" + this.intFlowId + ".js'");
                QuickSQL.ExecuteSqlNonQuery("DELETE FROM oa_flow_type WHERE flow_id=" + this.intFlowId);
                return;
            }
            if (this.intSortId != 0 && this.intFlowId == 0)
            {
                // A sort is deleted only when no flow type has that sort_id; otherwise message9 is
                // set and nothing changes.
                if (QuickSQL.ReadFieldValue("SELECT COUNT(*) FROM oa_flow_type WHERE sort_id=" + this.intSortId, 0) == 0)
                {
                    QuickSQL.ExecuteSqlNonQuery("DELETE FROM oa_flow_sort WHERE sort_id=" + this.intSortId);
                    strMessage = this._stringLocalizer["flow.data.message11"];
                }
                else
                {
                    strMessage = this._stringLocalizer["flow.data.message9"];
                }
                return;
            }

        }
        catch (Exception ex)
        {
            // The exception text is placed between two localized fragments and written straight to
            // the response.
            Response.WriteAsync(this._stringLocalizer["ateglobal.minimal.openapplication.alter.debug1"] + ex.Message + this._stringLocalizer["ateglobal.minimal.openapplication.alter.debug2"]);
            return;
        }
    }

}
