/*
 * Loads the public contact groups into dtbGroup for the page to render.
 */
using ExpressOA.Business;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace ExpressOA.Pages.office.mgmt.contact;
[Authorize]
public class group_listModel : PageModel
{
    public DataTable dtbGroup = new DataTable();

    /// <summary>
    /// The public contact groups.
    /// </summary>
    public void OnGet()
    {
        // Ordering by group_id after sort_no keeps groups that share a sort number in a fixed
        // order.
        dtbGroup = new doContactGroup().getDataTable("select group_id, group_name, is_public from contact_group where is_public = 1 order by sort_no, group_id");
    }
}
