/*
 * Lists the public contacts of one group. The group_id from the query string or form is bound and
 * passed as a SQL parameter, and the rows land in dtbContact for the page to render.
 */
using ExpressOA.Business;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;

namespace ExpressOA.Pages.office.mgmt.contact;
[Authorize]
public class contact_listModel : PageModel
{
    [BindProperty(Name = "group_id", SupportsGet = true)]
    public int intGroupId { get; set; }
    private int _intGroupId;
    public DataTable dtbContact = new DataTable();

    /// <summary>
    /// The public contacts of the group.
    /// </summary>
    public void OnGet()
    {
        _intGroupId = intGroupId;
        // Sorting by contact_id after contact_name keeps contacts with the same name in a fixed
        // order. A missing group_id binds as 0 and matches only rows whose group_id is 0.
        dtbContact = new doContactGroup().getDataTable("select contact_id, contact_name, department, job_title, company_name, mobile_phone, landline, email from contact" +
            " where group_id = @group_id and is_public order by contact_name, contact_id", new Microsoft.Data.SqlClient.SqlParameter("@group_id", _intGroupId));
    }
}
