using ExpressOA.Base;
using ExpressOA.Code;
using ExpressOA.Models;
using ExpressOA.Utils;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using System.Data;
using static ExpressOA.Models.ModelEnum;
using Dapper;
using ExpressOA.Ext;

namespace ExpressOA.Pages.flow.type
{
    /// <summary>
    /// Signed-in users only; the category comes from "sort_id".
    /// </summary>
    [Authorize]
    public class type_listModel : PageModel
    {
        private readonly IStringLocalizer<type_listModel> _stringLocalizer;


        #region OnGet
        /// <summary>
        /// Binds the category from "sort_id" on GET; a missing value gives 0.
        /// </summary>
        [BindProperty(Name = "sort_id", SupportsGet = true)]
        public int intSortId { set; get; }


        /// <summary>
        /// Kept apart from the table rows so a paged view can show the full count.
        /// </summary>
        public long TotalItems;
        public DataTable dtbFlowType;
        public string strSortName;
        public string strMessage;

       

       

        

        public void OnGet()
        {
            
        }
        #endregion

        #region 公共函数

        /// <summary>
        /// Always gives an empty string for any flow id.
        /// </summary>
        public string FlowNums(int flowId) => string.Empty;

        /// <summary>
        /// Currently always returns null, so callers must allow for a null result.
        /// </summary>
        public string GetNewUserDeptPriv(string strNewUser, string strNewDept)
        {
           return null;
        }

        /// <summary>
        /// Currently always returns null.
        /// </summary>
        public string GetUserNames(string userIds)
        {
            return null;
        }

        //递归--取部门名称
        public void PrentDeptName(int deptId, ref string deptName, DataTable dtbDepartment)
        {
       
        }

        #endregion

        public type_listModel(Microsoft.Extensions.Localization.IStringLocalizer<type_listModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
    }
}
