using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Xml;
using ExpressOA.Code;


namespace ExpressOA.Pages.system.appearance
{
	[Authorize]
	[ValidateAntiForgeryToken]
	public class indexModel : PageModel
	{
		public bool isCopyright = false;
		public string strLitLoginHello = string.Empty;
		public string strLitLoginWallpaper = string.Empty;
		public string strMessage = string.Empty;
		private readonly IStringLocalizer<indexModel> _stringLocalizer;
		public indexModel(IStringLocalizer<indexModel> stringLocalizer)
		{
			_stringLocalizer = stringLocalizer;
		}

		[BindProperty]
		public string strLoginTitle { get; set; } = default!;

		[BindProperty]
		public string strLoginTop { get; set; } = default!;

		[BindProperty]
		public string strLoginHello { get; set; } = default!;

		[BindProperty]
		public string strLoginBottom { get; set; } = default!;

		[BindProperty]
		public IFormFile fileLoginWallpaper { get; set; } = default!;

		[BindProperty]
		public string strTitle { get; set; } = default!;

		[BindProperty]
		public string strBrowserTitle { get; set; } = default!;

		[BindProperty]
		public string strLogoImg { get; set; } = default!;

		public void OnGet()
		{
		}
		public void OnPost()
		{



		}
		/// <summary>
		/// 删除登录页面上传的壁纸
		/// </summary>
		public ActionResult OnPostDeleteWallpaperAsync()
		{
			XmlDataDocument? xmldoc = new XmlDataDocument();
			XmlTextReader? reader = new XmlTextReader("./appsettings.xml");
			reader.XmlResolver = null;
			xmldoc.Load(reader);
			string savePath = Path.Combine("wwwroot", xmldoc.SelectSingleNode(@"/System/LoginFilePath").InnerText);
			
			if (!Directory.Exists(savePath))
			{
				Directory.CreateDirectory(savePath);
			}
			var files = new DirectoryInfo(savePath).GetFiles();
			if(files.Length <= 0)
			{
				return new JsonResult(new { result = false, message = _stringLocalizer["DeleteWallpaperNodataError"] });
			}
			foreach (FileInfo fileInfo in files)
			{
				if (!SecurityFile.FileAllowDelete(Path.GetFileName(fileInfo.FullName)))
				{
					return new JsonResult(new { result = false, message = _stringLocalizer["WallpaperDeleteError"] });
				}
				File.Delete(fileInfo.FullName);
			}
			return new JsonResult(new { result = true, message = _stringLocalizer["DeleteWallpaperSuccess"] });
		}
	}
}
