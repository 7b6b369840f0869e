/*
 * Holds each user's attachment state for the current document. Path values live in the session
 * under keys prefixed "flow_attach.", so they last across that user's requests. The barcode text
 * lives only in HttpContext.Items for the current request; otherwise it is computed from
 * flow_form.longRunId through flow_method.BarCode. Outside a request, getters return their
 * defaults and setters do nothing.
 */
using ExpressOA.Code;

namespace ExpressOA
{
    /// <summary>
    /// 当前文档的附件状态：条码文字取当前工作；其余记在本用户的会话中
    /// </summary>
    public static class flow_attach
    {
        private static string Get(string name)
        {
            // An unset key returns null, which each property turns into its default.
            return Context.HttpContext?.Session.GetString("flow_attach." + name);
        }

        private static void Set(string name, string value)
        {
            // A null value is stored as "", so after a null assignment the getter returns ""
            // rather than the default.
            Context.HttpContext?.Session.SetString("flow_attach." + name, value ?? "");
        }

        /// <summary>
        /// 当前文档的条码文字：本请求设定的，否则为当前工作（flow_form.longRunId）的编号；没有工作时为空字符串
        /// </summary>
        public static string strBarCodeString
        {
            get
            {
                // A value set earlier in this request wins; otherwise every read queries the
                // database through BarCode.
                return Context.HttpContext?.Items["flow_attach.strBarCodeString"] as string ?? flow_method.BarCode(flow_form.longRunId);
            }
            set
            {
                if (Context.HttpContext != null)
                    Context.HttpContext.Items["flow_attach.strBarCodeString"] = value;
            }
        }

        /// <summary>
        /// 新归档文件的路径（相对于归档目录）
        /// </summary>
        public static string strAttachNewPath
        {
            get => Get("strAttachNewPath") ?? "";
            set => Set("strAttachNewPath", value);
        }

        /// <summary>
        /// 文档的临时文件路径；未设定时为临时目录下的 document 文件
        /// </summary>
        public static string strAttachTempPath
        {
            // The default is recomputed on each read, and CommonTempPath creates the folder as a
            // side effect.
            get => Get("strAttachTempPath") ?? SimDiySet.CommonTempPath() + "document";
            set => Set("strAttachTempPath", value);
        }

        /// <summary>
        /// 附件原名
        /// </summary>
        public static string strAttachOldName
        {
            get => Get("strAttachOldName") ?? "";
            set => Set("strAttachOldName", value);
        }
    }
}
