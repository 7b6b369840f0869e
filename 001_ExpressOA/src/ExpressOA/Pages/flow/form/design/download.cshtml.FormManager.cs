/*
 * Gives the download page a form database and a WFManager for the user's NameIdentifier claim,
 * built anew on each property access.
 */
using System.Security.Claims;
using ExpressFlow.Data;

namespace ExpressOA.Pages.flow.form.design
{
    /// <summary>
    /// 表单附件下载（页面的另一半）
    /// </summary>
    public partial class downloadModel
    {
        private readonly MDDatabase _mdDb = new MDDatabase();

        /// <summary>
        /// 表单附件（下载时允许当前用户打开该附件）
        /// </summary>
        private WFManager WFManager => new WFManager(this.User.FindFirstValue(ClaimTypes.NameIdentifier));
    }
}
