/*
 * Handles a v2 POST that starts a workflow run on behalf of another user, with the executor taken
 * only from the userId header and the target user from toUserId. After authorization,
 * required-field checks, launch permission and hosting relations, it resolves users, rewrites
 * image and attachment entries into GLO with newly stored file ids, and saves an OaFlowRun tagged
 * with the TaskWF_System setting. It then runs the first step through DoNewActionV2 and advances
 * steps left in stop states with AutoToNextStepV2. Exceptions are logged, and a saved run is
 * cleared.
 */
using ExpressBase.Common;
using ExpressOA.Base;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Brasator.FlowCore.Data;
using Brasator.FlowCore.Developer;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Brasator.FlowCore.Controllers;

/// <summary>
/// The file, nested-key and process helpers called here are inherited from FlowApiControllerBase.
/// </summary>
[ApiController]
[Route("webapi/v2/flow/create_forward")]
[EnableRateLimiting("webAPI")]
public class FlowCreateForwardController : FlowApiControllerBase
{
    [HttpPost]
    public async Task<FlowCreateForwardResult> Post(FlowCreateForward flowCreate)
    {
        // Replaced below by the object CheckFieldsRequired returns; every later return sends that
        // instance.
        var result = new FlowCreateForwardResult();
        FlowHelper flowHelper = new FlowHelper();
        DateTime datetimeLog = DateTime.Now;
        UserHelper userHelper = new UserHelper();
        string misApi = StaticData.SystemConfig["Mis_Api"];
        string misToken = StaticData.SystemConfig["Mis_Token"];
        // Authorization runs first; the userId header is decoded only after it passes.
        if (!FlowApi.AuthorizeCaller(HttpContext, out string strError))
        {
            result.Error = strError;
            return result;
        }

        // The header is Base64 of UTF-8 text and supplies the executor id for every later check;
        // invalid Base64 throws before the try block.
        string userId = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(Request.Headers["userId"].ToString()));

        // The cast needs CheckFieldsRequired to return a FlowCreateForwardResult; nameof(userId)
        // passes the literal text userId.
        result = (FlowCreateForwardResult)userHelper.CheckFieldsRequired(new FlowCreateForward(), flowCreate, nameof(userId));


        // FlowId is numeric here, so 0 stands for a missing value.
        if (flowCreate.FlowId == 0)
        {
            result.Error = "flowId不能为空";
            return result;
        }
        long flowId = flowCreate.FlowId;

        // WorkflowName plays the role of runName and becomes RunTitle, which is why the message
        // names runName.
        if (string.IsNullOrEmpty(flowCreate.WorkflowName))
        {
            result.Error = "runName不能为空";
            return result;
        }
        if (string.IsNullOrEmpty(flowCreate.createComment))
        {
            result.Error = "createComment不能为空";
            return result;
        }


        Flow flow = flowHelper.DataSource_PageDB().Query<Flow>().Where(x => x.id == flowId).ToList().FirstOrDefault();
        if (flow == null)
        {
            result.Error = "请求参数格式错误：flowId不存在";
            return result;
        }

        //在授权前，先判断权限，只有低开发上线的流程你才能发起
        var user = DataSource_PageDB().Query<Base_User>().Where(x => x.Id == userId).ToList().FirstOrDefault();
        // Here permission is judged for the header user, who is also the executor.
        bool canLunch = userHelper.canLunchFlow(flow, user);
        if (!canLunch)
        {
            result.Error = "您没有权限发起该流程";
            return result;
        }

        string errInfo, loginName;
        List<Base_User> toUsers;
        List<int> HostedUsers = new List<int>();
        //判断是否具有代办其他人，如果不是代办所有人，那么就是所有人代办
        if (!userHelper.LoadHostingRelations(userId, out errInfo, out loginName, out toUsers, out HostedUsers))
        {
            result.Error = "所有人正在办理中";
            return result;
        }

        // Stays 0 until the run is saved; the catch block clears created tasks only when it is
        // positive.
        long flowRunId = 0;

        try
        {

            Base_User user_execuser;

            user_execuser = DataSource_PageDB().Query<Base_User>().Where(x => x.Id == userId).FirstOrDefault();
            // The department comes from the executor, not the target user, and feeds both the
            // first free step's prcs_set and RunDeptId.
            var dept = user_execuser.Dept.FirstOrDefault();

            // Loaded inside the try, so a failure here is logged; only the first row is used, and
            // its FORM column must be non-empty.
            DataRow flowVars = flowHelper.GetFlowGlobalVariablesV2(flowId, null, userId).FirstOrDefault();

            var form = flowVars.AsString("FORM");
            if (string.IsNullOrEmpty(form))
            {
                result.Error = "流程信息错误：未绑定HTML表单";
                return result;
            }

            //需要被创建的人
            var user_to = DataSource_PageDB().Query<Base_User>().Where(x => x.Id == flowCreate.toUserId).FirstOrDefault();

            // toUserId is required, because the run is created for this user.
            if (user_to == null)
            {
                result.Error = "请求参数格式错误：toUserId不存在或已离职";
                return result;
            }

            // runUserId is optional; an empty value leaves user_run null, and RunUserId later
            // becomes 0.
            var user_run = DataSource_PageDB().Query<Base_User>().Where(x => x.Id == flowCreate.runUserId).FirstOrDefault();

            if (!string.IsNullOrEmpty(flowCreate.runUserId) && user_run == null)
            {
                result.Error = "请求参数格式错误：runUserId字符串不存在或已离职";
                return result;
            }

            var flowType = flow.flow_type ?? 0;

            //自由步骤类型传过来的prcs_set 如果没有就让用户自己设置
            if ((flowType == 1 || flowType == 2) && flowCreate.childFlowSteps != null)
            {
                // An empty list gets a single default step from TaskWF_Create_FirstStep with a
                // blank prcs_set.
                if (flowCreate.childFlowSteps.Count <= 0)
                {
                    int firstStept_def = StaticData.SystemConfig["TaskWF_Create_FirstStep"].AsInt();
                    flowCreate.childFlowSteps.Add(new ChildFlowSteps
                    {
                        prcs_to = firstStept_def,
                        prcs_set = ""
                    });
                }


                // Only the first step whose prcs_to converts to 1 receives the executor's
                // department id.
                var prcs_set = flowCreate.childFlowSteps.Where(x => x.prcs_to.AsInt() == 1).ToList().FirstOrDefault();

                if (prcs_set != null)
                {
                    prcs_set.prcs_set = dept.Id;
                }
            }
            //处理流程图片
            if (flowCreate.GOLs.Any())
            {
                // MDL@INFO is set aside so the loop neither downloads nor writes it, and it is
                // reinserted at the head of GOLs when present.
                var mdlInfo = flowCreate.GOLs.Where(x => x.Key == "MDL@INFO").ToList().FirstOrDefault();
                flowCreate.GOLs.Remove(mdlInfo);
                foreach (var item in flowCreate.GOLs)
                {
                    var itemImage = flowCreate.itemImages.Where(x => x.name == item.Key).ToList().FirstOrDefault();

                    var fileId = item.Value;

                    if (itemImage != null && !string.IsNullOrWhiteSpace(itemImage.url))
                    {
                        // The extension after the last dot must be exactly png, case-sensitive, so
                        // a name like logo.PNG is rejected.
                        string suffix = itemImage.url.Substring(itemImage.url.LastIndexOf(".", StringComparison.Ordinal) + 1);
                        if (suffix != "png")
                        {
                            result.Error = $"返回 {itemImage.name} 的图片格式错误，请返回png图片格式";
                            return result;
                        }
                        string fileName = itemImage.url.Substring(itemImage.url.LastIndexOf("/", StringComparison.Ordinal) +
                                                                    1);
                        // Downloads with the Mis_Api and Mis_Token settings, stores the file
                        // through a Base_FileDataController built by ActivatorUtilities from
                        // request services, and replaces the entry's value with the new id.
                        var httpWebRequestAsync = await GetMisFileAsync(misApi, misToken, itemImage.url);
                        var stream = await httpWebRequestAsync.Content.ReadAsStreamAsync();
                        Base_FileData baseFileData = new Base_FileData();
                        baseFileData.FileContent =
                            new Microsoft.AspNetCore.Http.FormFile(stream, 0, stream.Length, "file", fileName);
                        baseFileData.UserId = "0";
                        var fileDataById = await ActivatorUtilities.CreateInstance<Base_FileDataController>(HttpContext.RequestServices).Post(baseFileData);
                        fileId = fileDataById.Id.AsString();

                        // The destination path is RootCurrentPath joined with the returned Url
                        // after its backslashes are removed.
                        var fileDataByIdPath =
                            StaticData.SystemConfig["RootCurrentPath"] + fileDataById.Url.Replace("\\", "");

                        await StreamToFileAsync(stream, fileDataByIdPath);
                    }

                    //递归停止条件：键中不包含'#'
                    if (!item.Key.Contains("#"))
                    {
                        flowCreate.GLO[item.Key] = fileId;
                    }
                    else
                    {
                        //从键中提取实际的键名，例如从ORG#1#1中提取ORG
                        var actualKey = item.Key.Split('#')[0];

                        //从键中提取出循环的嵌套层级数
                        var levelString = item.Key.Split('#');
                        // For IMG#0#3 the key is IMG and the levels are [0, 3]; each level must
                        // parse as int, or the catch handles the exception.
                        var levels = levelString.Skip(1).Select(int.Parse).ToArray();

                        //使用新的方法来处理更新操作
                        UpdateNestedArayList(flowCreate.GLO, actualKey, levels, fileId);
                    }
                }
                if (mdlInfo != null)
                {
                    flowCreate.GOLs.Insert(0, mdlInfo);
                }
            }
            //处理附件
            if (flowCreate.GFLs.Any())
            {
                // Attachment entries in GFLs follow the same path as images, matched to
                // itemFileDatas by name, with no extension check.
                var mdlInfo = flowCreate.GFLs.Where(x => x.Key == "MDL@INFO").ToList().FirstOrDefault();
                flowCreate.GFLs.Remove(mdlInfo);
                foreach (var item in flowCreate.GFLs)
                {
                    var itemFileData = flowCreate.itemFileDatas.Where(x => x.name == item.Key).ToList().FirstOrDefault();

                    var fileId = item.Value;

                    if (itemFileData != null && !string.IsNullOrWhiteSpace(itemFileData.url))
                    {
                        string fileName = itemFileData.url.Substring(itemFileData.url.LastIndexOf("/", StringComparison.Ordinal) +
                                                                     1);
                        var httpWebRequestAsync = await GetMisFileAsync(misApi, misToken, itemFileData.url);
                        var stream = await httpWebRequestAsync.Content.ReadAsStreamAsync();
                        Base_FileData baseFileData = new Base_FileData();
                        baseFileData.FileContent =
                            new Microsoft.AspNetCore.Http.FormFile(stream, 0, stream.Length, "file", fileName);
                        baseFileData.UserId = "0";
                        var fileDataById = await ActivatorUtilities.CreateInstance<Base_FileDataController>(HttpContext.RequestServices).Post(baseFileData);
                        fileId = fileDataById.Id.AsString();

                        var fileDataByIdPath =
                            StaticData.SystemConfig["RootCurrentPath"] + fileDataById.Url.Replace("\\", "");

                        await StreamToFileAsync(stream, fileDataByIdPath);


                    }

                    //递归停止条件：键中不包含'#'
                    if (!item.Key.Contains("#"))
                    {
                        flowCreate.GLO[item.Key] = fileId;
                    }
                    else
                    {
                        //从键中提取实际的键名，例如从ORG#1#1中提取ORG
                        var actualKey = item.Key.Split('#')[0];

                        //从键中提取出循环的嵌套层级数
                        var levelString = item.Key.Split('#');
                        var levels = levelString.Skip(1).Select(int.Parse).ToArray();

                        //使用新的方法来处理更新操作
                        UpdateNestedArayList(flowCreate.GLO, actualKey, levels, fileId);
                    }
                }
                if (mdlInfo != null)
                {
                    flowCreate.GFLs.Insert(0, mdlInfo);
                }
            }


            // Read from GLO; unless it is missing or equal to -32768, its '|'-separated value must
            // have at least three parts, and index 2 is the GLO key that receives Attach_Name.
            var MDL_INFO = flowCreate.GLO.Where(x => x.Key == "MDL@INFO").FirstOrDefault();

            string filePath = "";

            if (MDL_INFO != null && MDL_INFO.Value.ToString() != "-32768")
            {
                var MDL_INFOSplit = MDL_INFO.Value.ToString().Split('|');

                

                // Files sent with the request are used first; fileList is consulted only when
                // Files is null or empty.
                if (flowCreate.Files != null && flowCreate.Files.Count > 0)
                {
                    foreach (var item in flowCreate.Files)
                    {
                        Base_FileData baseFileData = new Base_FileData();

                        var fileName = item.FileName;
                        string suffix = fileName.Substring(fileName.LastIndexOf(".", StringComparison.Ordinal) + 1);

                        // TaskWF_Create_Format is searched as a substring, so a suffix passes if
                        // it appears anywhere in the setting text.
                        var fileFormat = StaticData.SystemConfig["TaskWF_Create_Format"];

                        if (!fileFormat.Contains(suffix))
                        {
                            result.Error = $"附件格式不支持，请注意附件格式要求：{fileFormat} 格式";
                            return result;
                        }

                        baseFileData.FileContent =
                            new FormFile(item.FileStream, 0, item.FileStream.Length, "file", item.FileName);
                        var newFile = await ActivatorUtilities.CreateInstance<Base_FileDataController>(HttpContext.RequestServices).Post(baseFileData);

                        // Each file appends its id and a comma to Attach_ID, and name*id and a
                        // comma to Attach_Name; r.docx stored as id 9 adds 9, and r.docx*9,
                        // respectively.
                        flowCreate.Attach_ID += newFile.Id + ",";
                        flowCreate.Attach_Name += newFile.Name + "*" + newFile.Id + ",";

                        filePath += StaticData.SystemConfig["RootCurrentPath"] + StaticData.SystemConfig["SystemFilesPath"] +
                                    newFile.Uuid + newFile.Extension + "|";
                    }

                    if (!string.IsNullOrEmpty(filePath))
                    {

                        // Removes the trailing '|' and converts forward slashes to backslashes
                        // before the value is stored as Ext2.
                        filePath = (filePath.Remove(filePath.LastIndexOf("|"), 1)).Replace("/", @"\");

                        //文件名字拼接
                        flowCreate.GLO[MDL_INFOSplit[2]] = flowCreate.Attach_Name;
                    }


                }
                else if (!string.IsNullOrEmpty(flowCreate.fileList))
                {
                    // fileList holds comma-separated stored file ids; each must resolve to an
                    // existing file at RootCurrentPath, a slash, and its Url.
                    List<string> guids = flowCreate.fileList.Split(',').ToList();
                    if (guids.Any() && guids.Count > 0)
                    {
                        for (var i = 0; i < guids.Count; i++)
                        {
                            var fileDataById = await ActivatorUtilities.CreateInstance<Base_FileDataController>(HttpContext.RequestServices).GetById(guids[i]);
                            var newPath = StaticData.SystemConfig["RootCurrentPath"] + "/" + fileDataById.Url;
                            if (!System.IO.File.Exists(newPath))
                            {
                                // A missing file is reported through result.Files and stops
                                // creation before the run is saved.
                                result.Files = guids[i] + "没有此文件！请检查文件站点内是否存在此guid文件！"; ;
                                return result;
                            }
                            // The existing file is opened and uploaded again through Post, and the
                            // id and name appended are those of the record that Post returns.
                            var stream = System.IO.File.OpenRead(newPath);
                            FileData file = new FileData
                            {
                                FileName = fileDataById.Name,
                                FileStream = stream
                            };


                            var fileName = file.FileName;
                            string suffix =
                                fileName.Substring(fileName.LastIndexOf(".", StringComparison.Ordinal) + 1);
                            var fileFormat = StaticData.SystemConfig["TaskWF_Create_Format"];
                            if (!fileFormat.Contains(suffix))
                            {
                                result.Error = $"附件格式不支持，请注意附件格式要求：{fileFormat} 格式";
                                return result;
                            }


                            Base_FileData baseFileData = new Base_FileData();
                            baseFileData.FileContent =
                                new FormFile(file.FileStream, 0, file.FileStream.Length, "file", file.FileName);
                            var newFile = await ActivatorUtilities.CreateInstance<Base_FileDataController>(HttpContext.RequestServices).Post(baseFileData);

                            flowCreate.Attach_ID += newFile.Id + ",";
                            flowCreate.Attach_Name += newFile.Name + "*" + newFile.Id + ",";

                            filePath += StaticData.SystemConfig["RootCurrentPath"] +
                                        StaticData.SystemConfig["SystemFilesPath"] + newFile.Uuid + newFile.Extension + "|";
                        }

                        if (!string.IsNullOrEmpty(filePath))
                        {

                            filePath = (filePath.Remove(filePath.LastIndexOf("|"), 1)).Replace("/", @"\");

                            //文件名字拼接
                            flowCreate.GLO[MDL_INFOSplit[2]] = flowCreate.Attach_Name;
                        }


                    }
                }
            }

            // Request fields are updated here because DoNewActionV2 receives flowCreate itself.
            flowCreate.RunId = 0;
            flowCreate.Flow_Id = flowId;

            //创建人
            flowCreate.RunUserId = Convert.ToInt32(user_run?.Id);
            //执行人
            flowCreate.CreateUserId = user_to.Id;
            // Ext3 carries the TaskWF_System setting, and FormData is the GLO map serialized only
            // after every file id has been substituted.
            OaFlowRun flowRunModel = new OaFlowRun
            {
                Id = 0,
                FlowId = flowId,
                ModuleId = flowVars.AsInt(),
                Ext3 = StaticData.SystemConfig["TaskWF_System"].AsString(),
                CreateUserId = user_to.Id.AsInt(),
                RunUserId = Convert.ToInt32(user_run?.Id),
                FormData = JsonConvert.SerializeObject(flowCreate.GLO),
                ConDate = DateTime.Now,
                OldFileId = null,
                RunCode = 0,
                RunTitle = flowCreate.WorkflowName,
                RunDeptId = dept.Id,
                Ext2 = filePath
            };

            // Id is read back after Save into flowRunId so the catch block can clear the run.
            _ = flowHelper.Save(flowRunModel);
            flowRunId = flowRunModel.Id.ToInteger();

            await flowHelper.DoNewActionV2(flowCreate, flowVars, form, flowRunModel, user_execuser, user_to, user_run,
                flowId, flowHelper, HostedUsers, true,flowCreate.CreateComment);

            #region 添加 如果当前发起步骤是终止步骤，那么将会自动流转到下一步 HRM单据自扭转功能 START

            // Setting entries that convert to positive integers are added to the stop states, so a
            // setting of 3 gives {2, 4, 3}.
            var noRecondStopFlowType = StaticData.SystemConfig[ConfigKeys.TaskWF_Action_NoRecond_StopFlowType]
                .AsString().Split(',');

            var stopStates = new List<int>() { 2, 4 };
            var firstProcess = new List<int>() { 1 };

            if (noRecondStopFlowType.Length > 0)
            {
                foreach(var item in noRecondStopFlowType)
                {
                    var stopFlowType = item.AsInt();
                    if (stopFlowType > 0)
                    {
                        stopStates.Add(stopFlowType);
                        firstProcess.Add(stopFlowType);
                    }
                }
            }

            // Selects this run's steps whose OpFlag is in the stop states and whose PrcsFlag is
            // not 4, newest PrcsId first.
            var autoNextStepInfos = DataSource_PageDB().Query<OaFlowRunPrcs>()
                    .Where(x => x.RunId == flowRunId)
                    .Where(x => stopStates.Contains(x.OpFlag.Value) && x.PrcsFlag != 4) // 办理状态已完成
                    .OrderByDescending(x => x.PrcsId)
                    .ToQueryList()
                ;
            //有代办人继续走自动取下一步
            if (autoNextStepInfos.Any())
            {
                foreach (var item in autoNextStepInfos)
                {
                    // Reloaded for each step; First throws into the catch when the run row is
                    // missing.
                    var run = DataSource_PageDB().Query<OaFlowRun>().Where(x => x.Id == item.RunId).First();
                    var prcsInfo = GetProcessFlowInfo(flow, item, run).First();

                    var result1 = await flowHelper.AutoToNextStepV2(
                        prcsInfo, user_execuser, user_to, user_run, run,
                        item.Id.AsInt(), HostedUsers, true,
                        StaticData.SystemConfig[ConfigKeys.TaskWF_Default_DoNextComment_Agent],false);

                    // A return of 0 only writes a console line; other values are ignored.
                    if (result1 == 0)
                    {
                        Console.WriteLine("成功");
                    }
                }
            }

            #endregion 添加 如果当前发起步骤是终止步骤，那么将会自动流转到下一步 HRM单据自扭转功能 END

            result.Success = true;
            result.FlowId = flowId;
            result.RunId = flowRunModel.Id;
            // Spaces go first so the markers match: Trip (V.WORK_HOURS) becomes Trip(V.WORK_HOURS)
            // and then Trip.
            result.RunName = flowVars.AsString("RUNNAME")
                .Replace(" ", "")
                .Replace("(V.STD_HOURS)天", "")
                .Replace("<br>", "")
                .Replace("(V.STD_HOURS)", "")
                .Replace("(V.WORK_HOURS)", "");
            return result;
        }
        catch (Exception e)
        {
            // Logged with flowCreate.RunId, which is 0 once the run model was built, and the
            // seconds elapsed since the request began.
            await FlowLogsHelper.WriteLog(new Flow_Task_Log
            {
                flow_run_id = flowCreate.RunId.ToString(),
                Info = new
                {
                    e.Message,
                    e.StackTrace,
                },
                ConDate = DateTime.Now,
                ExecutionTime = DateTime.Now.Subtract(datetimeLog).TotalSeconds,
                Flag = 2
            });

            var logMsg = JsonConvert.SerializeObject(e);
            // The full exception is serialized as JSON into a system log entry.
            var log = new SYS_Logs
            {
                LOG_DATA = logMsg,
                LOG_MESSAGE = "创建流程失败,->发生异常",
                LOG_METHOD_NAME = this.GetType().Name + "->" + new StackTrace().GetFrame(0).GetMethod().Name,
                ORIGINALREFID = "",
                ADDITIONAL_MESSAGE = "",
                LOG_RESULT = false
            };
            _ = FlowHelper.writeSystemLog(log);

            //清理创建下的任务
            if (flowRunId > 0)
            {
                // Only a saved run is cleared, and the header user's id is passed as the user.
                flowHelper.ClearCreateTask(workflowId: flowRunId, flowRunId: flowRunId, userId: userId.AsLong());
            }
            

            // The exception message becomes Error.
            result.Error = e.Message;
            return result;
        }
    }

}
