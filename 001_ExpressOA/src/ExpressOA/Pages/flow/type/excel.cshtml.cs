using ExpressoaParams;
using ExpressOA.Dao;
using ExpressOA.Dao.Flow;
using ExpressOA.Dao.Flow.Extend;
using ExpressOA.Dao.Flow.Extend.Material;
using ExpressOA.Models;
using ExpressOA.Utils;
using ExpressOA.Entity;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using static ExpressOA.Models.ModelEnum;
using Dapper;
using Microsoft.VisualBasic.FileIO;
using ExpressOA.Ext;
using Microsoft.AspNetCore.Http.Features;
using ExpressOA.Pages.inc;

namespace ExpressOA.Pages.flow.type
{
    /// <summary>
    /// Only signed-in users reach this page; no role check is made here, so finer rights must come
    /// from elsewhere.
    /// </summary>
    [Authorize]
    public class type_excelModel : PageModel
    {
        private readonly IStringLocalizer<type_excelModel> _stringLocalizer;

        #region OnGet
        /// <summary>
        /// Bound from the "flow_id" key on both GET and POST, so the query string name must stay
        /// "flow_id"; a missing or non-numeric value binds as 0.
        /// </summary>
        [BindProperty(Name = "flow_id", SupportsGet = true)]
        public int intFlowId { set; get; }

        /// <summary>
        /// These option lists are posted back as well as shown, so whatever the form returns
        /// replaces them on POST.
        /// </summary>
        [BindProperty]
        public List<SelectListItem> listQueryItem { get; set; }
        [BindProperty]
        public List<SelectListItem> listQueryItem2 { get; set; }
        [BindProperty]
        public List<SelectListItem> listQueryItem3 { get; set; }

        /// <summary>
        /// Each selection list pairs with the option list of the same suffix: QueryItem with
        /// listQueryItem, QueryItem2 with listQueryItem2, QueryItem3 with listQueryItem3.
        /// </summary>
        [BindProperty]
        public List<string> QueryItem { get; set; }
        [BindProperty]
        public List<string> QueryItem2 { get; set; }
        [BindProperty]
        public List<string> QueryItem3 { get; set; }

        /// <summary>
        /// Plain fields are not model-bound, so they are empty on POST unless the handler sets them
        /// again.
        /// </summary>
        public string strFlowName;
        public string strFormName;
        public string strFormName2;
        public string strFormName3;
        public string strMessage;

      

        //数据初始化
        public void OnGet()
        {
          
        }
        #endregion

        #region OnPost
        //生成相应的文件--excel
        public void OnPost()
        {
          
        }
        #endregion

        /// <summary>
        /// The localizer is injected per page type, so its resource keys are looked up for this
        /// class only.
        /// </summary>
        public type_excelModel(Microsoft.Extensions.Localization.IStringLocalizer<type_excelModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
    }
}
