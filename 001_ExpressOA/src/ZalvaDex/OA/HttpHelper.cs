namespace ZalvaDex.OA
{
    /// <summary>
    /// 当前请求的文件操作
    /// </summary>
    public static class HttpHelper
    {
        /// <summary>
        /// 建立目录（已有时不变）
        /// </summary>
        public static void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// 把本次请求上传的第一个文件存为 path；成功时为真
        /// </summary>
        public static bool CopyFile(string path)
        {
            HttpRequest request = new HttpContextAccessor().HttpContext?.Request;
            IFormFile file = request != null && request.HasFormContentType ? request.Form.Files.FirstOrDefault() : null;
            if (file == null)
            {
                return false;
            }
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using FileStream stream = new FileStream(path, FileMode.Create);
                file.CopyTo(stream);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
