/*
 * Tracks which work the current user is handling and derives names from it. longRunId prefers a
 * positive "id" in the request and saves it to the session, so later requests without an id keep
 * the same work. strMkType reads that work's newest body to choose the document type.
 */
using ExpressOA.Code;

namespace ExpressOA
{
    /// <summary>
    /// 当前流程文档：本用户会话中最近打开的工作（请求带 id 时即为该工作）
    /// </summary>
    public static class flow_form
    {
        private const string SessionKey = "flow_form.longRunId";

        /// <summary>
        /// 当前工作编号：请求带 id（工作编号）时取它并记入会话，否则取会话中记下的；没有时为 0
        /// </summary>
        public static long longRunId
        {
            get
            {
                HttpContext context = Context.HttpContext;
                if (context == null)
                    return 0;
                // An id that does not parse, or is zero or negative, falls through to the session
                // value, which is not range-checked.
                if (long.TryParse(Brasator.Web.FormValue.ValString(context.Request, "id"), out long runId) && runId > 0)
                {
                    // Reading the property therefore writes to the session.
                    context.Session.SetString(SessionKey, runId.ToString());
                    return runId;
                }
                return long.TryParse(context.Session.GetString(SessionKey), out runId) ? runId : 0;
            }
            set
            {
                Context.HttpContext?.Session.SetString(SessionKey, value.ToString());
            }
        }

        /// <summary>
        /// 归档的日期目录名（年月日，如 20240501）
        /// </summary>
        public static string strMkTypeFullDate
        {
            get
            {
                // The date is the server's local date, as eight digits.
                return DateTime.Now.ToString("yyyyMMdd");
            }
        }

        /// <summary>
        /// 当前工作正文的类型：Word 正文（.doc/.docx）为 "word5"，其余为 "pdf"
        /// </summary>
        public static string strMkType
        {
            get
            {
                // A work without a body gives an empty path and extension, hence "pdf". Case is
                // ignored, so ".DOCX" also gives "word5".
                string strExtension = Path.GetExtension(flow_doing.LatestBody(longRunId)).ToLowerInvariant();
                return strExtension == ".doc" || strExtension == ".docx" ? "word5" : "pdf";
            }
        }
    }
}
