/*
 * Returns the text of wwwroot/js/{id}.js under the current working directory and keeps it in a
 * per-instance Hashtable, so each id is read from disk at most once per instance.
 */
using System.Collections;

namespace Brasator.FlowCore
{
    /// <summary>
    ///ScriptPage 的摘要说明
    /// </summary>
    public class ScriptPage
    {
        private Hashtable base64File = new Hashtable();

        public ScriptPage()
        {
        }

        public string GetScriptString(string strId)
        {
            // 脚本按编号取自 wwwroot/js/{id}.js，编号只取文件名部分；不存在时为空
            string strKey = System.IO.Path.GetFileName(strId ?? string.Empty);
            if (!base64File.ContainsKey(strKey))
            {
                string strPath = System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "wwwroot", "js", strKey + ".js");
                // An empty key or an absent file caches an empty string, so a file created later
                // stays unseen by this instance.
                base64File[strKey] = strKey.Length > 0 && System.IO.File.Exists(strPath) ? System.IO.File.ReadAllText(strPath) : string.Empty;
            }
            return (string)base64File[strKey];
        }
    }
}
