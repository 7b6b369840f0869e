/*
 * Deletes a learning post on POST once the approval list for the delete form and this post id
 * grants the delete mode. It describes the CmsLearning row and the CmsFiles rows that share its
 * PostId as two dictionaries for CommonClass.DeleteFrom. It then redirects to the index at the
 * same pager, or to the error page.
 */
using ExpressOA.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace ExpressOA.Pages.office.mgmt.cms.learning
{
    [Authorize]
    public class deleteModel : PageModel
    {
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intPostId { get; set; } = 0;
        [BindProperty(Name = "pager", SupportsGet = true)]
        public long intPage { get; set; } = 0;
        public void OnPost()
        {
            try
            {
                // The lowercased list must contain the delete mode followed by a comma, and an id
                // of zero or less fails here with the e=2 redirect.
                if (intPostId > 0 && CommonClass.Get_Approve_List(Constants.Form_Del_CmsLearning, intPostId.ToString()).ToLower().Contains(AppConstant.mode_del + ","))
                {
                    string[] fields = { "TableName", "Name", "Value", "ARFieldName", "IsTran" };
                    // There are five values per table, in the order of fields. No value can hold a
                    // comma because the string is split on commas, so '|' later becomes a comma
                    // and '_' becomes a quote, turning _Null_ into 'Null'.
                    string strValues = "CmsLearning,PostId," + intPostId + ",_Null_,0,CmsFiles,PostId," + intPostId + ",_Null_,0";
                    string[] values = strValues.Split(",");
                    List<Dictionary<string, string>> LstFileds = new List<Dictionary<string, string>>();
                    for (int index = 0; index < 2; index++)
                    {
                        Dictionary<string, string> dicJobParam = new Dictionary<string, string>();
                        for (int x = 0; x < fields.Length; x++)
                        {
                            dicJobParam.Add(fields[x], values[index * fields.Length + x].Replace('_', '\'').Replace('|', ','));
                        }
                        LstFileds.Add(dicJobParam);
                    }
                    // Only a negative result counts as failure; zero or more goes back to the
                    // index.
                    if (CommonClass.DeleteFrom(LstFileds) < 0)
                    {
                        Response.Redirect("/errors?e=1&u=/office/mgmt/cms/learning/index");
                    }
                    else
                    {
                        Response.Redirect("/office/mgmt/cms/learning/index?pager=" + intPage.ToString());
                    }
                }
                else
                {
                    Response.Redirect("/errors?e=2&u=/office/mgmt/cms/learning/index?pager=" + intPage.ToString());
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged here, and no redirect follows.
                CommonClass.OutError("0", "CIM/delete.cs Method - OnGet", ex.Message, ex.StackTrace, CommonClass.Get_Full_Path("Default.aspx"), enumlogSaveType.Internal_posting);
            }
        }
    }
}
