/*
 * Serves plain-text handlers for a category editor. Select returns one OFFICE_CMS_TYPE row as a
 * delimited string, Delete removes a row, and the add and update posts write TYPE_NAME. Select,
 * Delete and UpdateCategory read the type id from the "intTypeId" request value into
 * intSelectTypeId, while the name comes from the bound strTypeName. Delete, AddCategory and
 * UpdateCategory check a management privilege before opening the database. Callers tell the
 * results apart by the returned text.
 */
using ZalvaDex.Code;
using ZalvaDex.Unrestricted;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using System.Data;

namespace ZalvaDex.Pages.office.mgmt.cms.config
{
    [Authorize]
    public class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;

        public indexModel(IStringLocalizer<indexModel> stringLocalizer) => _stringLocalizer = stringLocalizer;

        [BindProperty]
        public int intTypeId { get; set; }

        [BindProperty]
        public string strTypeName { get; set; }

        /// <summary>
        /// Set per request by the handlers from the raw request value rather than from the bound
        /// intTypeId.
        /// </summary>
        private int intSelectTypeId;
        private string strSelectTypeName;

        public void OnGet()
        {

        }

        // these methods are used to configure the tabbed SELECT box :

        public ActionResult OnGetSelect()
        {
            intSelectTypeId = Tools.Conv2Int(Tools.Request2Str("intTypeId"));

            using MyDbContext dbContext = Tools.GetDbContext();

            DataTable dtbCmsType = Tools.GetDataTable(dbContext, "SELECT * FROM OFFICE_CMS_TYPE WHERE TYPE_ID = " + intSelectTypeId + "");

            if (dtbCmsType.Rows.Count == 0)
            {
                // The leading 0 marks a missing row, against 1 on success.
                return new ContentResult() { StatusCode = 200, Content = "0*|*|*" };
            }

            string strTypeName = Tools.Nvl(dtbCmsType.Rows[0]["TYPE_NAME"]);
            string strTypeChief = Tools.Nvl(dtbCmsType.Rows[0]["TYPE_CHIEF"]);
            int intAllowComment = Tools.Conv2Int(dtbCmsType.Rows[0]["ALLOW_COMMENT"]);
            string strRemark = Tools.Nvl(dtbCmsType.Rows[0]["REMARK"]);

            // Fields follow in the order status, name, chief, comment flag, remark, e.g.
            // "1*|*News*|*u1*|*1*|*text".
            return new ContentResult() { StatusCode = 200, Content = "1*|*" + strTypeName + "*|*" + strTypeChief + "*|*" + intAllowComment + "*|*" + strRemark };
        }

        public ActionResult OnGetDelete()
        {
            if (!ZalvaDex.OA.Fun.isUserPrivMgmt(OA.MyOfficeDefine.OFFICE_CMS, OA.MyOfficeDefine.PRIV_DELETE))
            {
                return new ContentResult() { StatusCode = 401, Content = _stringLocalizer["MSG_DEL_CATEGORY_PERMISSION"] };  // a 401 http error for km_jsHttp.js
            }

            intSelectTypeId = Tools.Conv2Int(Tools.Request2Str("intTypeId"));

            using MyDbContext dbContext = Tools.GetDbContext();

            DataTable dtbCmsType = Tools.GetDataTable(dbContext, "SELECT * FROM OFFICE_CMS_TYPE WHERE TYPE_ID = " + intSelectTypeId + "");

            if (dtbCmsType.Rows.Count == 0)
            {
                // A missing row still returns status 200, so callers tell it apart from DELETE_OK
                // by the text.
                return new ContentResult() { StatusCode = 200, Content = "OBJECT_NOT_FOUND" };
            }

            dbContext.Database.ExecuteSqlRaw("DELETE FROM OFFICE_CMS_TYPE WHERE TYPE_ID = {0}", intSelectTypeId);

            return new ContentResult() { StatusCode = 200, Content = "DELETE_OK" };
        }

        public ActionResult OnPostAddCategory()
        {
            if (!ZalvaDex.OA.Fun.isUserPrivMgmt(OA.MyOfficeDefine.OFFICE_CMS, OA.MyOfficeDefine.PRIV_ADD))
            {
                return new ContentResult() { StatusCode = 401, Content = _stringLocalizer["MSG_ADD_CATEGORY_PERMISSION"] };
            }

            using MyDbContext dbContext = Tools.GetDbContext();
            // Only TYPE_NAME is inserted, and a null name is stored as an empty string.
            dbContext.Database.ExecuteSqlRaw("INSERT INTO OFFICE_CMS_TYPE (TYPE_NAME) VALUES ({0})", strTypeName ?? "");

            return new ContentResult() { StatusCode = 200, Content = "ADD_CATEGORY_OK" };
        }

        public ActionResult OnPostUpdateCategory()
        {
            if (!ZalvaDex.OA.Fun.isUserPrivMgmt(OA.MyOfficeDefine.OFFICE_CMS, OA.MyOfficeDefine.PRIV_UPDATE))
            {
                // This refusal returns status 200, unlike the 401 of the other handlers, so only
                // its text separates it from UPDATE_CATEGORY_OK.
                return new ContentResult() { StatusCode = 200, Content = _stringLocalizer["MSG_MOD_CATEGORY_PERMISSION"] };
            }

            intSelectTypeId = Tools.Conv2Int(Tools.Request2Str("intTypeId"));

            using MyDbContext dbContext = Tools.GetDbContext();
            // Both values are passed as parameters; a type id that matches no row updates nothing
            // and still reports UPDATE_CATEGORY_OK.
            dbContext.Database.ExecuteSqlRaw("UPDATE OFFICE_CMS_TYPE SET TYPE_NAME = {0} WHERE TYPE_ID = {1}", strTypeName ?? "", intSelectTypeId);

            return new ContentResult() { StatusCode = 200, Content = "UPDATE_CATEGORY_OK" };
        }

    }

}
