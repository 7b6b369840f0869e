/*
 * Bundles helpers that the flow API controllers share. None of them keeps state on the controller,
 * so each call stands alone and they can be called in any order. The data source methods return a
 * new instance on every call and leave its lifetime to the caller. The file helpers move bytes
 * from a stream to disk or fetch them over HTTP, and the rest read request data or flow data.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 创建接口控制器的公共部分：数据源、文件写入、嵌套变量、步骤信息与网页登录的用户
    /// </summary>
    public abstract class FlowApiControllerBase : ControllerBase
    {
        /// <summary>
        /// Each call builds a new FlowPageDB, and FlowPageDB rereads its table on every Query, so
        /// repeated calls repeat that loading.
        /// </summary>
        protected FlowPageDB DataSource_PageDB()
        {
            return new FlowPageDB();
        }

        protected Microsoft.EntityFrameworkCore.DbContext DataSourcePageDB2()
        {
            // Returns a new context that the caller owns and must dispose.
            return new Brasator.FlowCore.Service.FlowContext();
        }

        /// <summary>
        /// 把流（从头）写入文件
        /// </summary>
        protected async Task StreamToFileAsync(Stream stream, string path)
        {
            // Seekable streams are rewound so the whole content is written even if it was read
            // before; a non-seekable stream is copied from its current position.
            if (stream.CanSeek)
                stream.Seek(0, SeekOrigin.Begin);
            // Missing folders are created first, and FileMode.Create then overwrites any file
            // already at path.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using FileStream file = new FileStream(path, FileMode.Create);
            await stream.CopyToAsync(file);
        }

        /// <summary>
        /// 取图片或附件：url 为 misApi 下的相对地址或完整地址；令牌 misToken 只发给 Mis_Api 的主机
        /// </summary>
        protected static Task<HttpResponseMessage> GetMisFileAsync(string misApi, string misToken, string url)
        {
            HttpClient httpClient = new HttpClient { BaseAddress = new Uri(misApi) };
            Uri requestUri = new Uri(httpClient.BaseAddress, url);
            // The token is added only when the resolved address has the same scheme, host and port
            // as misApi. A relative path resolves onto misApi and so gets the token, while an
            // absolute url to another host is fetched without it.
            if (requestUri.GetLeftPart(UriPartial.Authority) == httpClient.BaseAddress.GetLeftPart(UriPartial.Authority))
            {
                httpClient.DefaultRequestHeaders.Add("token", misToken);
            }
            return httpClient.GetAsync(requestUri);
        }

        /// <summary>
        /// 嵌套列表中的一项（字段 key 第 levels 层各序号）：存为 "key#层#序" 项
        /// </summary>
        protected void UpdateNestedArayList(GlobalVariables glo, string key, int[] levels, string value)
        {
            // Example: key "items", levels {2, 0} and value "x" set the entry "items#2#0" to "x",
            // replacing any earlier value under that key.
            glo[key + "#" + string.Join("#", levels)] = value;
        }

        /// <summary>
        /// 工作步骤行对应的设计步骤（org_flow_process 的行）
        /// </summary>
        protected IEnumerable<DataRow> GetProcessFlowInfo(Flow flow, OaFlowRunPrcs prcs, OaFlowRun run)
        {
            // Rows are matched on the flow id, narrowed to int for the parameter, and on the step
            // number prcs.PrcsId.
            return FlowApi.Query("SELECT * FROM org_flow_process WHERE flow_id = @flow_id AND prcs_id = @prcs_id",
                new Microsoft.Data.SqlClient.SqlParameter("@flow_id", (int)flow.id), new Microsoft.Data.SqlClient.SqlParameter("@prcs_id", prcs.PrcsId)).Rows.Cast<DataRow>();
        }

        /// <summary>
        /// 网页登录的用户（org_user.id）；未登录为空串
        /// </summary>
        protected string Prcs_Auth_GetUserId(HttpRequest request)
        {
            // A request whose principal is missing or not authenticated yields the empty string.
            return request.HttpContext.User?.Identity?.IsAuthenticated == true ? request.HttpContext.User.Identity.Name : "";
        }
    }
}
