/*
 * Handles the v1 GET that creates a workflow run from query parameters, with no form variables.
 * The caller id comes from Prcs_Auth_GetUserId or, when that is blank, from the user mapped to an
 * API key, while the target user is matched by U_ID against createUserId, and flow types 1 and 2
 * are refused. The run is built by turning a field dictionary into XML and then into an OaFlowRun,
 * and it is saved with empty form data. If a later exception occurs, a saved run is deleted again.
 */
using ExpressBase.Common;
using ExpressOA.Base;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Brasator.FlowCore.Developer;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Brasator.FlowCore.Controllers;

[ApiController]
[Route("webapi/v1/flow/create")]
public class FlowCreateV1Controller : FlowApiControllerBase
{
    /// <summary>
    /// 创建流程
    /// </summary>
    /// <param name="flowId"></param>
    /// <param name="createUserId"></param>
    /// <returns></returns>
    [HttpGet]
    public FlowCreateResultV1 Get(string apiKey, int flowId, string createUserId)
    {
        var result = new FlowCreateResultV1();
        DataRow flow_vars;
        UserHelper userHelper = new UserHelper(this.HttpContext);
        FlowHelper flowHelper = new FlowHelper();
        // A blank id from the request falls back to the user id that the registered
        // IApiKeyProvider maps to apiKey; a non-blank id is converted with AsInt.
        var userId_f = Prcs_Auth_GetUserId(Request);
        long userId = 0;
        long flowRunId = 0;

        if (string.IsNullOrWhiteSpace(userId_f))
        {
            var _apiKeyProvider= HttpContext.RequestServices.GetService(typeof(IApiKeyProvider)) as IApiKeyProvider;
            userId = _apiKeyProvider.GetUserIdForKey(apiKey);
        }
        else
        {
            userId = userId_f.AsInt();
        }
        // A caller id of 0 is accepted only when createUserId is given.
        if (userId == 0 && string.IsNullOrWhiteSpace(createUserId))
        {
            result.Error = "请求头参数userId，body参数createUserId 不能都为空";
            return result;
        }

        // Set to createUserId when it is present, otherwise to the caller id as text; it drives
        // the hosting relations and the flow variables.
        string userId_self;

        //如果传过来了就用传过来的不用公式取
        if (!string.IsNullOrWhiteSpace(createUserId))
        {
            userId_self = createUserId;
        }
        else
        {
            //传的CreateUserId，这个userId_self为保险起见
            userId_self = userId.ToString();
        }


        string errInfo, loginName;
        List<Base_User> toUsers;
        List<int> HostedUsers = new List<int>();
        //判断是否具有代办其他人，如果不是代办所有人，那么就是所有人代办
        if(!userHelper.LoadHostingRelations(userId_self, out errInfo, out loginName, out toUsers, out HostedUsers))
        {
            result.Error = "所有人正在办理中";
            return result;
        }
        if (!flowHelper.GetFlowGlobalVariables(flowId, out flow_vars, userId_self))
        {
            result.Error = "流程参数定义错误或表单或流程不存在或尚未发布：" + flowHelper.ErrMsg;
            return result;
        }
        // A blank FORM short-circuits to null; otherwise GetFormDesign must return a DataRow, and
        // any other result, including null, fails the type pattern.
        if (!(((string.IsNullOrWhiteSpace(flow_vars.AsString("FORM"))) ? null : flowHelper.GetFormDesign(flow_vars.AsInt("FORM"))) is DataRow formData))
        {
            result.Error = "流程信息错误：未绑定HTML表单";
            return result;
        }

        // Only exceptions inside this block lead to deletion of a saved run; the checks above
        // return before any run exists.
        try
        {
            Base_User user_execuser, user_run, user_to;
            Base_User IsUserNull = DataSource_PageDB().Query<Base_User>().Where(x => x.Id == userId.ToString()).FirstOrDefault();
            if (IsUserNull == null)
            {
                result.Error = "请求头参数userId格式错误：用户不存在";
                return result;
            }
            var tb_flow_get = DataSource_PageDB().Query<Flow>().Where(x => x.id == flowId).FirstOrDefault();
            // The U_ID lookup below runs only when IsChargeType is positive and
            // TaskWF_CREATE_RUNUSER_UID is false.
            var chargeType = tb_flow_get.IsChargeType();
            var runUserofUID = StaticData.SystemConfig["TaskWF_CREATE_RUNUSER_UID"].AsBool();
            if (chargeType > 0 && !runUserofUID)
            {
                var params1 = Http.RequestParams<FormCollection>(HttpContext);
                string uId = params1.AsString("U_ID");
                if (string.IsNullOrWhiteSpace(uId))
                {
                    result.Error = "请求参数格式错误：U_ID传入的工号不存在";
                }
                else
                {
                    var Params = new Dictionary<string, object>
                    {
                        { "ID_NO", uId }
                    };
                    // A parameterized query with @ID_NO joins the archive table to users by u_id;
                    // exactly one returned row sets runUserofUID to true.
                    var queryModel3 = "select a.id as UID,b.id as userId from oa_hris_archive as a left join s_base_user as b on a.id = b.u_id where a.id=@ID_NO ";
                    var conn = DataSourcePageDB2().Database.GetDbConnection();
                    // The using block disposes the connection after the query; query errors are
                    // written to the console and not rethrown.
                    using (conn)
                    {
                        try
                        {
                            var fromLaborContract = conn.QuerySqlToJsonObject(queryModel3, Params);
                            if (fromLaborContract != null && fromLaborContract.Count() == 1)
                            {
                                var id = fromLaborContract.JData[0]["UID"];
                                runUserofUID = true;
                                user_run = DataSource_PageDB().Query<Base_User>().Where(x => x.U_ID == id.ToString()).FirstOrDefault();
                            }
                            else
                            {
                                result.Error = $"请求参数格式错误：U_ID:{uId} 不存在";
                            }

                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("查询错误：" + ex.Message);
                        }

                    }

                }
            }

            // runUserofUID decides whether the run user is matched by U_ID or by Id, in both cases
            // against the caller's userId as text.
            user_run = runUserofUID ? DataSource_PageDB().Query<Base_User>().Where(x => x.U_ID == userId.ToString()).FirstOrDefault() : DataSource_PageDB().Query<Base_User>().Where(x => x.Id == userId.ToString()).FirstOrDefault(); ;
            user_execuser = DataSource_PageDB().Query<Base_User>().Where(x => x.Id == userId.ToString()).FirstOrDefault();
            // The target user is matched by U_ID, not by Id.
            user_to = DataSource_PageDB().Query<Base_User>().Where(x => x.U_ID == createUserId.AsString()).FirstOrDefault();

            if (user_execuser == null)
            {
                result.Error = "请求头参数userId格式错误：操作人不存在";
                return result;
            }

            if (user_to == null)
            {
                result.Error = "请求参数格式错误：createUserId字符串不存在";
                return result;
            }


            var dept = user_to.Dept.FirstOrDefault();
            if (dept == null)
            {
                result.Error = "请求参数格式错误：创建人createUserId已离职或不存在";
                return result;
            }
            var flow = DataSource_PageDB().Query<Flow>().Where(x => x.id == flowId).FirstOrDefault();

            var flowType = flow.flow_type ?? 0;
            // Flow types 1 and 2 are rejected, while a null flow_type counts as 0 and passes.
            if ((flowType == 1 || flowType == 2))
            {
                result.Error = "任务类型（1/2）：为自由步骤流程和子流程，暂时不支持使用此版本接口进行扭转！";
                return result;
            }
            //指定发起时间
            var nowYearMonth = DateTime.Now.ToString("yyyyMM");
            // The run is stamped with the current time and a six-digit yyyyMM year-month string,
            // both passed to CreateBaseXml.
            var CONDATE = DateTime.Now;

            // Nested inside the run dictionary under its own key, with client_id taken from
            // TaskWF_External_CONFIG_ID and repetition false.
            Dictionary<string, object> EXTERNAL_CONFIG = new Dictionary<string, object>();

            EXTERNAL_CONFIG.Add("client_id", StaticData.SystemConfig["TaskWF_External_CONFIG_ID"].AsLong());
            EXTERNAL_CONFIG.Add("repetition", false);

            // This dictionary is passed with the executor id to CreateBaseXml, and VXmlToModel
            // reads the resulting XML into an OaFlowRun.
            Dictionary<string, object> flow_run = new Dictionary<string, object>();
            flow_run.Add("RUN_ID", 0);
            flow_run.Add("FLOW_ID", flowId);
            flow_run.Add("SUB_FLOW_ID", 0);
            flow_run.Add("FORM_ID", flow_vars.AsString("FORM"));
            //创建人
            flow_run.Add("RUN_USER_ID", user_run.Id.AsInt());
            //执行人
            flow_run.Add("CREATE_USER_ID", user_to.Id.AsInt());
            flow_run.Add("EXTERNAL_CONFIG", EXTERNAL_CONFIG);
            var xml = RequestHelper.CreateBaseXml<Dictionary<string, dynamic>>
                (user_execuser.Id.AsString(), flow_run, nowYearMonth, CONDATE);

            var flowRunModel = RequestHelper.VXmlToModel<OaFlowRun>(xml);

            // FormData is set to the serialized empty object {}, as this endpoint receives no form
            // variables.
            flowRunModel.FormData = flowRunModel.FormData = JsonConvert.SerializeObject(new { }, Formatting.Indented);
            flowRunModel.RunDeptId = dept.Id;
            _ = flowHelper.Save(flowRunModel);
            flowRunId = flowRunModel.Id.ToInteger();

            //执行动作
            Http.RedirectRequestURL(HttpContext,
                HttpContext.Request.QueryString.ToString(), "webapi/v2/createfinish");

            // After the RedirectRequestURL call with the current query string and the
            // webapi/v2/createfinish route, the result is still filled in and returned.
            result.Success = true;
            result.FlowId = flowId;
            result.RunId = flowRunModel.Id;
            result.RunName = flow_vars.AsString("RUNNAME").Replace(" ", "").Replace("(V.STD_HOURS)天", "").Replace("<br>", "").Replace("(V.STD_HOURS)", "").Replace("(V.WORK_HOURS)", "");
            // RUN_NO gets a shorter cleanup that removes only spaces and (V.STD_HOURS)天.
            result.RUN_NO = flow_vars.AsString("RUN_NO").Replace(" ", "").Replace("(V.STD_HOURS)天", "");
            return result;
        }
        catch (Exception e)
        {
            //清理创建下的任务
            if (flowRunId > 0)
            {
                // A saved run is deleted outright here, whereas the v2 endpoints call
                // ClearCreateTask.
                flowHelper.Delete(flowRunId);
            }

            result.Error = e.Message;
            return result;
        }
    }
}
