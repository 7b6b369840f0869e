/*
 * Edits the login page and title appearance settings. OnGet loads the current values from
 * ConfigManager into the bound properties and builds the wallpaper preview tag. OnPost may first
 * store an uploaded wallpaper image in the directory that appsettings.xml names under wwwroot. It
 * then writes every text setting through SysParaDao.SetPara and calls OnGet again to rebuild the
 * page. A separate handler empties that wallpaper directory and clears the wallpaper setting.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Xml;
using ExpressOA.Code;
using Brasator.FlowCore;
using Brasator.FlowCore.Data;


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
			ConfigManager config = new ConfigManager();
			strLoginTitle = config.AppearanceLoginTitle;
			strLoginTop = config.AppearanceLoginTop;
			strLoginHello = config.AppearanceLoginWelcome;
			strLoginBottom = config.AppearanceLoginBottom;
			strTitle = config.AppearanceTitle;
			strBrowserTitle = config.AppearanceBrowserTitle;
			strLogoImg = config.AppearanceLogoImg;
			strLitLoginHello = strLoginHello;
			// The path is HTML-encoded so that quotes in it cannot break out of the src attribute;
			// when no wallpaper is configured, no tag is rendered.
			strLitLoginWallpaper = string.IsNullOrEmpty(config.AppearanceLoginWallpaper) ? "" : "<img alt=\"wallpaper\" src=\"" + HtmlEncoder.Default.Encode(config.AppearanceLoginWallpaper) + "\" />";
		}
		public void OnPost()
		{
			// 壁纸只收图片
			if (fileLoginWallpaper != null && fileLoginWallpaper.Length > 0)
			{
				// GetFileName drops any directory part in the client's file name, so the file
				// always lands in the configured folder.
				string strFileName = Path.GetFileName(fileLoginWallpaper.FileName);
				// The check is case-insensitive: photo.PNG passes, while notes.txt is refused and
				// the page reloads with an error before any setting is saved.
				if (!new[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp" }.Contains(Path.GetExtension(strFileName).ToLowerInvariant()))
				{
					OnGet();
					strMessage = _stringLocalizer["WallpaperTypeError"];
					return;
				}
				string strLoginFilePath = LoginFilePath();
				string savePath = Path.Combine("wwwroot", strLoginFilePath);
				Directory.CreateDirectory(savePath);
				// FileMode.Create overwrites an existing file of the same name.
				using (FileStream stream = new FileStream(Path.Combine(savePath, strFileName), FileMode.Create))
				{
					fileLoginWallpaper.CopyTo(stream);
				}
				// Example: with LoginFilePath "upload/login/" and the file "a.png", the file is
				// saved at wwwroot/upload/login/a.png and the setting becomes
				// "/upload/login/a.png".
				SysParaDao.SetPara("AppearanceLoginWallpaper", "/" + strLoginFilePath.Trim('/') + "/" + strFileName);
			}
			SysParaDao.SetPara("AppearanceLoginTitle", strLoginTitle);
			SysParaDao.SetPara("AppearanceLoginTop", strLoginTop);
			SysParaDao.SetPara("AppearanceLoginWelcome", strLoginHello);
			SysParaDao.SetPara("AppearanceLoginBottom", strLoginBottom);
			SysParaDao.SetPara("AppearanceTitle", strTitle);
			SysParaDao.SetPara("AppearanceBrowserTitle", strBrowserTitle);
			SysParaDao.SetPara("AppearanceLogoImg", strLogoImg);
			// Reloading after the writes rebuilds the form fields and the wallpaper preview from
			// configuration.
			OnGet();
			strMessage = _stringLocalizer["SaveSuccess"];
		}
		/// <summary>
		/// 登录页壁纸目录（./appsettings.xml 的 /System/LoginFilePath，位于 wwwroot 下）
		/// </summary>
		private static string LoginFilePath()
		{
			XmlDocument xmldoc = new XmlDocument();
			xmldoc.Load("./appsettings.xml");
			// appsettings.xml must contain /System/LoginFilePath; if the node is absent,
			// SelectSingleNode returns null and reading InnerText throws.
			return xmldoc.SelectSingleNode(@"/System/LoginFilePath").InnerText;
		}
		/// <summary>
		/// 删除登录页面上传的壁纸
		/// </summary>
		public ActionResult OnPostDeleteWallpaperAsync()
		{
			XmlDataDocument? xmldoc = new XmlDataDocument();
			XmlTextReader? reader = new XmlTextReader("./appsettings.xml");
			// With no resolver, no external resources referenced by the XML are fetched while it
			// loads.
			reader.XmlResolver = null;
			xmldoc.Load(reader);
			string savePath = Path.Combine("wwwroot", xmldoc.SelectSingleNode(@"/System/LoginFilePath").InnerText);
			
			// The folder is created if needed so that GetFiles has something to read; an empty
			// folder then gives the no-data error.
			if (!Directory.Exists(savePath))
			{
				Directory.CreateDirectory(savePath);
			}
			var files = new DirectoryInfo(savePath).GetFiles();
			if(files.Length <= 0)
			{
				return new JsonResult(new { result = false, message = _stringLocalizer["DeleteWallpaperNodataError"].Value });
			}
			foreach (FileInfo fileInfo in files)
			{
				// Files are checked one by name at a time; the first refused name stops the loop,
				// files already deleted stay deleted, and the wallpaper setting is not cleared.
				if (!SecurityFile.FileAllowDelete(Path.GetFileName(fileInfo.FullName)))
				{
					return new JsonResult(new { result = false, message = _stringLocalizer["WallpaperDeleteError"].Value });
				}
				System.IO.File.Delete(fileInfo.FullName);
			}
			// 登录页不再显示已删除的壁纸
			SysParaDao.SetPara("AppearanceLoginWallpaper", "");
			return new JsonResult(new { result = true, message = _stringLocalizer["DeleteWallpaperSuccess"].Value });
		}
	}
}
