/*
 * Manages the desktop components stored in the SysDBControl table. Custom rows have IsBuiltIn = 0
 * and built-in rows have IsBuiltIn = 1. Two GET handlers return the non-deleted rows of each kind
 * as JSON. The write handlers add, edit and soft-delete custom rows and edit built-in rows. Each
 * write handler first requires a positive "Uid" in the session and then works from the bound
 * properties.
 */
using System.ComponentModel.DataAnnotations;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;

using System.Collections;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.FileProviders;
using ExpressOA.Code;
using System.Data;
using System.Text.Json.Nodes;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Unicode;
using JsonConvert = Newtonsoft.Json.JsonConvert;
using JsonSerializer = System.Text.Json.JsonSerializer;
using ZalvaDex;

namespace ExpressOA.Pages.system.appearance
{
	[Authorize]
	[ValidateAntiForgeryToken]
	public class homeModel : PageModel
	{
		private readonly CommonLocalizationService _localization;
		private readonly IStringLocalizer<indexModel> _stringLocalizer;
		public homeModel(CommonLocalizationService localization, IStringLocalizer<indexModel> stringLocalizer)
		{
			_localization = localization;
			_stringLocalizer = stringLocalizer;
		}

		/// <summary>
		/// SupportsGet lets OnGetDelete read the id from the query string, while the POST handlers
		/// read it from the form.
		/// </summary>
		[BindProperty(SupportsGet = true)]
		public int intControlId { get; set; } = default!;

		[BindProperty]
		public string strControlName { get; set; } = default!;

		[BindProperty]
		public bool IsDisplay { get; set; } = true;

		[BindProperty]
		public string strControlNo { get; set; } = default!;

		[BindProperty]
		public string strControlPos { get; set; } = default!;

		[BindProperty]
		public string strByFuncCode { get; set; } = default!;


		[BindProperty]
		public string strByUserId { get; set; } = default!;


		[BindProperty]
		public string strControlHtmlCode { get; set; } = default!;



		/// <summary>
		/// These BuiltIn properties are a separate set of fields used only by OnPostBuiltInUpdate,
		/// so the built-in form does not share values with the custom form.
		/// </summary>
		[BindProperty]
		public string strBuiltInControlName { get; set; } = default!;

		[BindProperty]
		public bool BuiltInIsDisplay { get; set; } = true;

		[BindProperty]
		public string strBuiltInControlNo { get; set; } = default!;

		[BindProperty]
		public string strBuiltInControlPos { get; set; } = default!;


		public void OnGet()
		{
		}

		/// <summary>
		/// 获取
		/// </summary>
		public ActionResult OnGetSelect()
		{
			string strResult = string.Empty;
			SqlSugarDbContext dbContext = new SqlSugarDbContext();
			// Only live custom rows are listed, newest first by ID.
			string str = "SELECT IntControlId, StrControlName, IsDisplay, StrControlNo, StrControlPos, StrByUserId, StrControlHtmlCode, StrByFuncCode,StrInfo FROM SysDBControl WHERE IsBuiltIn = 0 AND IsDelete = 0 order by ID Desc";

			DataTable dt = dbContext.GetComboOfDataTable(str);
			// The response is {result, count, data}; Newtonsoft writes the DataTable as an array
			// of row objects keyed by column name, and count equals the number of rows.
			strResult = JsonConvert.SerializeObject(new { result = true, count = dt.Rows.Count, data = dt });
			return Content(strResult);
		}
		/// <summary>
		/// 获取
		/// </summary>
		public ActionResult OnGetBuiltInSelect()
		{
			string strResult = string.Empty;
			SqlSugarDbContext dbContext = new SqlSugarDbContext();
			// Built-in rows come back with no ORDER BY, so their order is whatever the database
			// returns.
			string str = "SELECT IntControlId, StrControlName, IsDisplay, StrControlNo, StrControlPos, StrByUserId, StrControlHtmlCode, StrByFuncCode,StrInfo FROM SysDBControl WHERE IsBuiltIn = 1 AND IsDelete = 0";
			DataTable dt = dbContext.GetComboOfDataTable(str);
			strResult = JsonConvert.SerializeObject(new { result = true, count = dt.Rows.Count, data = dt });
			return Content(strResult);
		}
		public ActionResult OnGetDelete()
		{
			string strResult = string.Empty;
			// If the session has no Uid or it is 0 or less, a localized error is returned and the
			// database is not touched.
			if ((HttpContext.Session.GetInt32("Uid") ?? 0) <= 0)
			{
				return new JsonResult(new { result = false, message = _stringLocalizer["LoginValidityOfError"].Value });
			}
			SqlSugarDbContext dbContext = new SqlSugarDbContext() { };

			string[] arrayStr = new string[1];
			arrayStr[0] = "IsDelete = 1";

			// This is a soft delete: the row stays in the table with IsDelete = 1 and drops out of
			// both select handlers, because they filter on IsDelete = 0.
			dbContext.UpdateInfo("SysDBControl", arrayStr, "IntControlId = " + intControlId);
			strResult = JsonConvert.SerializeObject(new { result = true, message = _stringLocalizer["DeleteSuccess"].Value });
			return Content(strResult);
		}
		public ActionResult OnPostAdd()
		{
			string strResult = string.Empty;
			string strControlHtmlCodeEncoder = string.Empty;
			if ((HttpContext.Session.GetInt32("Uid") ?? 0) <= 0)
			{
				return new JsonResult(new { result = false, message = _stringLocalizer["LoginValidityOfError"].Value });
			}


			SqlSugarDbContext db = new SqlSugarDbContext();
			// No more than ten live custom components are allowed; with ten or more already
			// present, the request is refused with a localized message and nothing is inserted.
			if (db.GetCount("SysDBControl", "IsDelete = 0 AND IsBuiltIn = 0") >= 10)
			{
				strResult = JsonConvert.SerializeObject(new { result = false, message = _stringLocalizer["NewDesktopHomepageCount"].Value });
				return Content(strResult);
			}

			var defaultOptions = new JsonSerializerOptions
			{
				// 跳过HTML转义
				Encoder = JavaScriptEncoder.Create(UnicodeRanges.All), // 同时解码Unicode
				WriteIndented = false
			};
			strControlHtmlCodeEncoder = JsonSerializer.Serialize(strControlHtmlCode, defaultOptions);

			Hashtable? ht = new Hashtable();
			ht.Add("IntControlId", intControlId);
			ht.Add("StrControlName", strControlName);
			ht.Add("IsDisplay", IsDisplay);
			ht.Add("StrControlNo", strControlNo);
			ht.Add("StrControlPos", strControlPos);
			ht.Add("StrByFuncCode", strByFuncCode);
			ht.Add("StrByUserId", strByUserId);
			ht.Add("StrControlHtmlCode", strControlHtmlCodeEncoder);
			// New rows are always custom and live, whatever the form posted.
			ht.Add("IsBuiltIn", 0);
			ht.Add("IsDelete", 0);
			db.Insert("SysDBControl", ht);
			// Success JSON is written only when ExecuteNonquery reports affected rows; otherwise
			// the response body is empty.
			if (db.ExecuteNonquery() > 0)
			{
				strResult = JsonConvert.SerializeObject(new { result = true, message = _stringLocalizer["AddNewDesktopCompomentSuccess"].Value });
			}


			return Content(strResult);
		}

		public ActionResult OnPostUpdate()
		{
			string strResult = string.Empty;
			string strControlHtmlCodeEncoder = string.Empty;
			if ((HttpContext.Session.GetInt32("Uid") ?? 0) <= 0)
			{
				return new JsonResult(new { result = false, message = _stringLocalizer["LoginValidityOfError"].Value });
			}

			SqlSugarDbContext db = new SqlSugarDbContext();

			var defaultOptions = new JsonSerializerOptions
			{
				// 跳过HTML转义
				Encoder = JavaScriptEncoder.Create(UnicodeRanges.All), // 同时解码Unicode
				WriteIndented = false
			};
			strControlHtmlCodeEncoder = JsonSerializer.Serialize(strControlHtmlCode, defaultOptions);

			Hashtable? ht = new Hashtable();
			// IsBuiltIn and IsDelete are left out here, so an edit cannot change a row's kind or
			// its deleted state.
			ht.Add("StrControlName", strControlName);
			ht.Add("IsDisplay", IsDisplay);
			ht.Add("StrControlNo", strControlNo);
			ht.Add("StrControlPos", strControlPos);
			ht.Add("StrByFuncCode", strByFuncCode);
			ht.Add("StrByUserId", strByUserId);
			ht.Add("StrControlHtmlCode", strControlHtmlCodeEncoder);
			// The target row is chosen only by intControlId; as with the add, an empty body comes
			// back when no row is affected.
			db.Update("SysDBControl", ht, "IntControlId = " + intControlId);
			if (db.ExecuteNonquery() > 0)
			{
				strResult = JsonConvert.SerializeObject(new { result = true, message = _stringLocalizer["ModifyComponentSuccess"].Value });
			}
			return Content(strResult);
		}
		public ActionResult OnPostBuiltInUpdate()
		{
			string strResult = string.Empty;
			if ((HttpContext.Session.GetInt32("Uid") ?? 0) <= 0)
			{
				return new JsonResult(new { result = false, message = _stringLocalizer["LoginValidityOfError"].Value });
			}

			SqlSugarDbContext db = new SqlSugarDbContext();
			Hashtable? ht = new Hashtable();
			// The submitted name is stored only when the component is hidden; a displayed built-in
			// component gets an empty name.
			ht.Add("StrControlName", BuiltInIsDisplay == false ? strBuiltInControlName : "");
			ht.Add("IsDisplay", BuiltInIsDisplay);
			ht.Add("StrControlNo", strBuiltInControlNo);
			ht.Add("StrControlPos", strBuiltInControlPos);
			// Function code and user id are always cleared for built-in components, and
			// StrControlHtmlCode is not written, so their stored HTML is kept.
			ht.Add("StrByFuncCode", "");
			ht.Add("StrByUserId", "");
			// The IsBuiltIn = 1 condition means this handler cannot change a custom row, even when
			// it is given a custom row's id.
			db.Update("SysDBControl", ht, "IsBuiltIn = 1 AND IntControlId = " + intControlId);
			if (db.ExecuteNonquery() > 0)
			{
				strResult = JsonConvert.SerializeObject(new { result = true, message = _stringLocalizer["ModifyComponentSuccess"].Value });
			}
			return Content(strResult);
		}
	}
}
