/*
 * Finds the web root for editor image uploads, falling back to ContentRootPath/wwwroot when
 * WebRootPath is null, and ensures its fckimages folder exists on every read.
 */
using Microsoft.AspNetCore.Hosting;

namespace ExpressOA.Pages.office.mgmt.cms.party
{
    public partial class upload_imageModel
    {
        /// <summary>
        /// 编辑器图片的根目录（网站根目录，图片在其下 fckimages/，以 /fckimages/ 访问）
        /// </summary>
        private string _Imaga_Path
        {
            get
            {
                IWebHostEnvironment environment = HttpContext.RequestServices.GetRequiredService<IWebHostEnvironment>();
                string strRoot = environment.WebRootPath ?? Path.Combine(environment.ContentRootPath, "wwwroot");
                // CreateDirectory does nothing when the folder already exists, so repeated reads
                // are harmless.
                Directory.CreateDirectory(Path.Combine(strRoot, "fckimages"));
                return strRoot;
            }
        }
    }
}
