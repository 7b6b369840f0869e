/*
 * Serves one page of a user's work list. Result checks through FlowApi.Authorize that the
 * HttpContext may act for UserId, and only then fills the total and the page through Fill. The
 * elapsed time is recorded whether or not authorization passed. HttpContext must be set before
 * Result is called.
 */
using System.Diagnostics;
using Microsoft.AspNetCore.Http;

namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 工作列表请求：用户创建或经办过的工作，按页（PageSize 为 0 时不分页，PageIndex 从 1 起）
    /// </summary>
    public class FlowListRequest
    {
        public HttpContext HttpContext { get; set; }

        public string UserId { get; set; }

        public long PageSize { get; set; }

        public long PageIndex { get; set; }

        /// <summary>
        /// 本请求的接口地址
        /// </summary>
        public string Url()
        {
            // Values are encoded into the query string; for example, UserId "7", PageSize 20 and
            // PageIndex 1 give "?userId=7&pageSize=20&pageIndex=1".
            return "webapi/v2/flow/list" + QueryString.Create(new Dictionary<string, string>
            {
                ["userId"] = UserId, ["pageSize"] = PageSize.ToString(), ["pageIndex"] = PageIndex.ToString()
            }).ToUriComponent();
        }

        public FlowListResult Result()
        {
            Stopwatch watch = Stopwatch.StartNew();
            FlowListResult result = new FlowListResult { ReturnCode = FlowApi.Failure };
            // On failure the list stays unset and ErrorMessage carries the reason.
            if (FlowApi.Authorize(HttpContext, UserId, out string error))
            {
                (result.TotalItems, result.FlowList) = Fill(UserId, PageSize, PageIndex);
                result.ReturnCode = FlowApi.Success;
            }
            else
                result.ErrorMessage = error;
            result.TotalMilliseconds = FlowApi.Milliseconds(watch);
            return result;
        }

        internal static (long, List<FlowRunBase>) Fill(string userId, long pageSize, long pageIndex)
        {
            // userId must not be null here, since Trim is called on it.
            userId = userId.Trim();
            // MyWork is called twice: the call with true supplies the total in the first row's
            // "records" column, and the call with false supplies the rows mapped by ToRunBase.
            return (Convert.ToInt64(WorkflowCore.MyWork(pageSize, pageIndex, true, userId).Rows[0]["records"]),
                WorkflowCore.MyWork(pageSize, pageIndex, false, userId).AsEnumerable().Select(FlowApi.ToRunBase).ToList());
        }
    }
}
