using System.Collections;

namespace Brasator.FlowCore
{
    /// <summary>
    ///ScriptPage 的摘要说明
    /// </summary>
    public class ScriptPage
    {
        /// <summary>
        /// Caches script content by Id for the lifetime of this instance.
        /// </summary>
        private Hashtable base64File = new Hashtable();

        public ScriptPage()
        {
        }

        public string GetScriptString(string strId)
        {
            return null;
        }
    }
}
