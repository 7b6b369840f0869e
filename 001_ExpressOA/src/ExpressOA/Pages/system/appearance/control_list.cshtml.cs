/*
 * Serves the desktop control list page and gives its view two lookups through the injected string
 * localizer. One returns the localized text for a single key; the other turns a comma-separated
 * list of ids into a comma-joined list of localized user texts.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using System.Text.Json;
using ExpressOA.Code;
using ExpressOA.Base;

namespace ExpressOA.Pages.system.appearance
{
	[Authorize]
	public class control_listModel : PageModel
	{
		private readonly IStringLocalizer<otherModel> _stringLocalizer;
		public control_listModel(IStringLocalizer<otherModel> stringLocalizer)
		{
			_stringLocalizer = stringLocalizer;
		}
		public void OnGet()
		{
		}
		//数据字典多语言调用方法
		public string strLocalizer(string str)
		{
			string strResult = string.Empty;
			strResult = _stringLocalizer[str];
			return strResult;
		}
		/// <summary>
		/// 通过英文逗号取出语言
		/// </summary>
		public string GetUserNames(string str)
		{
			string strResult = string.Empty;
			// The input must not be null; each piece is used as it stands, without trimming.
			string[] strUserArray = str.Split(",");
			if (strUserArray.Length > 0)
			{
				for (int i = 0; i < strUserArray.Length; i++)
				{
					// A comma is added only before the second and later entries, so "3,7" yields
					// the text for User_3, then a comma, then the text for User_7.
					strResult = string.IsNullOrEmpty(strResult) ? "" : strResult + ",";
					strResult = strResult + _stringLocalizer["User_" + strUserArray[i].ToString()];
				}
			}
			else
			{
				strResult = "";
			}
			return strResult;
		}
	}
}
