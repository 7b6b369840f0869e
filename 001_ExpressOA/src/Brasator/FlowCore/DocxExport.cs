/*
 * Turns workflow run data into Word documents by building HTML as strings and handing it to
 * HtmlToOpenXml, which writes a .docx that embeds the HTML as an alternative-format chunk for Word
 * to render. CreateDocx is the full export path. It loads the run's resources into
 * workflowResource, then writes a flow-diagram placeholder, the comments, attachment blocks and
 * one iframe per form. It saves that HTML to the target path and then overwrites the file with the
 * .docx. CreateSingleFormDocx and ConvertToDocx pass ready-made HTML straight to
 * ConvertHtmlToDocx. GetPrcsDetail builds a separate step-history page and depends on CreateDocx
 * having filled workflowResource on the same instance.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using ExpressOA.EliteBase.Extensions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Localization;
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Web;
using Microsoft.Extensions.Localization;
using Brasator.FlowCore;
using Microsoft.Extensions.DependencyInjection;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using Microsoft.AspNetCore.Http.Features;

namespace Brasator.FlowCore
{
    public class DocxExport
    {
        string _currentCulture, _currentUICulture;
        /// <summary>
        /// Run resources loaded by CreateDocx. GetPrcsDetail reads CurrentFlowId, PrcsWc and
        /// CurFlowName from it, so the field is null on an instance where CreateDocx has not run
        /// with a positive runId.
        /// </summary>
        private WorkflowResource workflowResource;


        /// <summary>
        /// Culture code used for every StringLocalizer lookup and passed to the resource and
        /// feedback services; GetComment replaces it with a value derived from WFVariable.lanType.
        /// </summary>
        public string CurrentUICulture
        {
            get { return _currentUICulture; }
            set
            {
                _currentUICulture = value;
            }
        }

        /// <summary>
        /// Creates a fresh WorkflowResource on each call instead of using the workflowResource
        /// field, so it works before CreateDocx has loaded anything.
        /// </summary>
        public string StringLocalizer(string strLocal)
        {
            return new WorkflowResource().StringLocalizer(strLocal, CurrentUICulture);
        }


        /// <summary>
        /// Leaves CurrentUICulture null until the property is set.
        /// </summary>
        public DocxExport()
        {

        }

        /// <summary>
        /// 匯出docx文件
        /// </summary>
        /// <param name="currentUICulture">流程表单文件创建的语言</param>
        public DocxExport(string currentUICulture)
        {
            CurrentUICulture = currentUICulture;
        }

        // 創建docx
        public void CreateDocx(long runId, string userId, string tempPath, string tempFileName)
        {
            // A runId of zero or below produces no file at all, not even an empty one.
            if (runId > 0)
            {
                workflowResource = WorkflowResourceService.GetWorkflowResource(runId, CurrentUICulture);
                string html = "";

                // 宣告一個HTML的Stream物件, 並寫入HTML的內容
                Stream htmlStream = new MemoryStream();
                // Everything is buffered in memory first because the same HTML is both saved to
                // disk and passed on to the converter.
                StreamWriter htmlWriter = new StreamWriter(htmlStream, Encoding.UTF8);

                html = @"<!DOCTYPE html><html><header><meta charset='UTF-8'></header>";
                htmlWriter.Write(html);

                html = GetFlowDiagram(runId);//流程图
                //写到word文件中时，不用現實BPMN的按鈕
                html = html.Replace("margin-top:30px;", "display: none;");
                htmlWriter.Write(html);

                html = GetComment(runId);               
                htmlWriter.Write(html);
                DataTable dtForm = new DataTable();
                // The form list is copied out of the resource's reader into a table so its rows
                // can be walked.
                dtForm.Load(workflowResource.CurReaderForm);
                int i = 0;
                string fileData;
                string attFile;
                string data;
                string attFilePath;
                int formId;
                // Each form row writes one attachment block (only when ATT_FILE is set) and then
                // one iframe, in the reader's row order.
                foreach (DataRow dr in dtForm.Rows)
                {
                    attFile = dr["ATT_FILE"].ParseToString();
                    formId = dr["FORM_ID"].ParseToInt(0);

                    if (!string.IsNullOrEmpty(attFile))
                    {
                        // i counts only the rows that carry an attachment, so the labels run 1, 2,
                        // 3 across the forms that have one.
                        i = i + 1;
                        // ATT_FILE must contain a '*', and the text after the first '*' is the
                        // stored relative path; without a '*' the index lookup throws. For
                        // 'x*docs/report.png' this gives 'docs/report.png'.
                        attFilePath = attFile.Split('*')[1];
                        // The extension is the second dot-separated piece, not the last one:
                        // 'docs/report.png' gives 'png', while 'a.tar.gz' gives 'tar'. A path with
                        // no dot gets no attachment block.
                        if (attFilePath.Split('.').Length >= 2)
                        {
                        string extType = attFilePath.Split('.')[1].ToString();
                        // The extension becomes the input type, and only png and jpg get an image
                        // src under /Uploads; other types get an empty src. The value shown is the
                        // path after its first '/', e.g. 'report.png'.
                        fileData = string.Format("<div style='margin:50px;width:80%'><table>" +
                            "<tr><th><h3>{1}{0}：</h3></th></tr>" +
                            "<tr><td><input type='{2}' src='{3}' value='{4}' /></td></tr>" +
                            "</table></div>", i, StringLocalizer("附件"), extType, extType == "png" || extType == "jpg" ? $"{GlobalConfigs.AbsoluteWebRootPath}/Uploads/" + attFilePath : "", attFilePath.Substring(attFilePath.IndexOf("/") + 1));
                        htmlWriter.Write(fileData);
                        }
                    }

                    // The iframe points at the ConvertToHtml API for this run, current node, user
                    // and form, so the form body is fetched from that endpoint when the HTML is
                    // rendered instead of being inlined here.
                    data = @"<div style='margin:50px'>
                        <iframe src='" + GlobalConfigs.AbsoluteWebRootPath + "/api/rd/flow/ConvertToHtml/" + runId + "/" + workflowResource.CurrentNode.ParseToInt(0) + "/" + userId + "/" + dr["FORM_ID"] + "' frameborder='0' style='width: 100%';' height: calc(100vh - 80px);' allowfullscreen='true'></iframe></div>";
                    htmlWriter.Write(data);
                }

                html = @"</html>";
                htmlWriter.Write(html);
                htmlWriter.Flush();
                // Rewind so that CopyTo starts at the beginning of the buffered HTML.
                htmlStream.Position = 0;

                //写入本地
                string fileNameAndPath = Path.Combine(tempPath, tempFileName);
                // The HTML is saved under the target name first; the stream is closed before
                // ConvertHtmlToDocx recreates the same path as a .docx.
                FileStream fs = File.Create(fileNameAndPath);
                htmlStream.CopyTo(fs); fs.Close();
                // Rewind again, because CopyTo left the position at the end and ReadToEnd would
                // otherwise return an empty string.
                htmlStream.Position = 0;
                html = new StreamReader(htmlStream, Encoding.UTF8).ReadToEnd();
                ConvertHtmlToDocx(html, fileNameAndPath);
            }
        }

        //以表单作成docx
        public void CreateSingleFormDocx(long runId, string userId, int formId, string tempPath, string tempFileName)
        {
            // Each form's HTML is joined with FlowConvertToHtmlController.DocxPageBreak between
            // forms, and node id 0 is passed.
            string html = string.Join(Controllers.FlowConvertToHtmlController.DocxPageBreak, Controllers.FlowConvertToHtmlController.Html(runId, 0, formId).Select(form => form.Value)); // 即 /api/rd/flow/ConvertToHtml/{runId}/0/{userId}/{formId}?isApi=1 的内容
            //写入本地
            string fileNameAndPath = Path.Combine(tempPath, tempFileName);
            ConvertHtmlToDocx(html, fileNameAndPath);
        }

        //由HTML轉docx格式
        public void ConvertToDocx(int formId, string tempPath, string tempFileName)
        {

            // The path is relative, so it resolves against the process's current directory; formId
            // 12 reads WFDesigner/html/12.html. A missing file makes File.ReadAllText throw.
            string html = File.ReadAllText(Path.Combine("WFDesigner", "html", formId + ".html"));
            //根据Html生成docx
            string fileNameAndPath = Path.Combine(tempPath, tempFileName);
            //写到word文件中时，不用現實BPMN的按鈕
            html = html.Replace("margin-top:30px;", "display: none;");
            ConvertHtmlToDocx(html, fileNameAndPath);

        }


        //由HTML轉docx格式
        public void ConvertHtmlToDocx(string htmlCode, string docxFullPath)
        {
            string convertError = "";
            // Only HtmlCode is set, so the A4, portrait and zero-margin defaults of
            // HtmlToOpenXmlSettings apply.
            HtmlToOpenXml mOpenXml = new HtmlToOpenXml();
            mOpenXml.Convert(new HtmlToOpenXmlSettings { HtmlCode = htmlCode }, docxFullPath, ref convertError);
        }



        // 取得附件
        private string GetAttachment(string publicAttachmentId)
        {
            string outerHtml = "";
            // An empty id yields an empty string. Otherwise one link line is emitted per
            // attachment row, so zero rows also yield an empty string.
            if (publicAttachmentId.ParseToString() != "")
            {
                //讀取公共附件的檔案
           
                // 工作的公共附件（org_attachment，FlowFilesDao），链接为 /webapi/v2/flowfile/download
                DataTable attachList = FlowFilesDao.SelectByAttachmentId(publicAttachmentId);
                for(int i=0;i < attachList.Rows.Count;i++)
                {
                    var attach = attachList.Rows[i];
                    // The link uses the row's file_guid against the flowfile download endpoint;
                    // only the displayed name is HTML-encoded.
                    string AttachmentFiles = GlobalConfigs.AbsoluteWebRootPath + "/webapi/v2/flowfile/download?guid=" + attach["file_guid"];

                    outerHtml += "<div style='width:100%'><a href='" + AttachmentFiles + "'>" + System.Net.WebUtility.HtmlEncode(attach["name"].ParseToString()) + "</a></div>";
                }
            }
            return outerHtml;
        }



        // 取得批注
        private string GetComment(long runId)
        {
            string outerHtml = "";
            // All feedback for the run is fetched in the culture current at entry.
            var allComment = SupperClass.GetRunFeedback(runId.ParseToInt(), 0, null , CurrentUICulture);



            // With no comments the panel is still written but set to visibility:hidden, which
            // hides it while keeping its space in the layout.
            string isHide = "visible";
            if (allComment.Count == 0)
            {
                isHide = "hidden";
            }

            outerHtml += @"<div style='height:auto;margin-left:300px;padding-left:10px;padding-right:10px;visibility:" + isHide + "'>";
            outerHtml += "<h4>" + StringLocalizer("批注") + "："; ;
            outerHtml += @"<div style='border: 1px solid #c6ccd0;background-color:#272822'>";

            // The heading above was localized with the incoming culture. From here on
            // CurrentUICulture follows WFVariable.lanType and keeps that value after the method
            // returns, which affects later StringLocalizer calls on this instance.
            if (WFVariable.lanType == LanType.繁体)
                CurrentUICulture = Language.Cht;
            else if (WFVariable.lanType == LanType.简体)
                CurrentUICulture = Language.Chs;
            else
                CurrentUICulture = Language.Eng;

            for (var i = 0; i < allComment.Count; i++)
            {
                var row = allComment[i];
                var userName = row.F_USER_NAME;
                var editDate = row.F_EDIT_DATE;

                try
                {
                    // Dates later than 2020-01-01 are reformatted through
                    // ToDateTimeWFFormatString. A value that doesn't parse throws, and the empty
                    // catch keeps the raw text.
                    if (DateTime.Parse(editDate.ParseToString("2020-01-01")) > DateTime.Parse("2020-01-01"))
                        editDate = DateTime.Parse(editDate.ParseToString()).ToDateTimeWFFormatString();
                }
                catch
                { }

                DateTime tempDate;
                // If the text, possibly already reformatted, parses again, it is shown with the
                // thread culture's long date plus short time pattern, which does not depend on
                // CurrentUICulture.
                if (DateTime.TryParse(editDate, out tempDate))
                    editDate = tempDate.ToString(DateTimeFormatInfo.CurrentInfo.LongDatePattern + " " + DateTimeFormatInfo.CurrentInfo.ShortTimePattern);

                var contents = row.Contents;

                // Decoding first turns encoded markup into real tags so the later patterns can
                // strip it. For example, '&lt;div class="a"&gt;Hi&lt;/div&gt;' becomes '<div
                // class="a">Hi</div>'. The div rule then makes it '\r\nHi</div>', and the generic
                // tag rule leaves '\r\nHi'.
                contents = System.Web.HttpUtility.HtmlDecode(contents);
                // Only div tags with attributes match here, since the pattern needs a space after
                // div. A bare <div> falls through to the generic rule and is dropped without a
                // line break.
                contents = System.Text.RegularExpressions.Regex.Replace(contents, "<div .+?>", "\r\n");
                // Style blocks are removed before the generic tag rule runs; that rule would
                // remove only the tags and leave the CSS text inside the comment.
                contents = System.Text.RegularExpressions.Regex.Replace(contents, "<style[^>]*?>[\\s\\S]*?<\\/style>", String.Empty);
                contents = System.Text.RegularExpressions.Regex.Replace(contents, "<script.*>(<script>)", String.Empty);
                contents = System.Text.RegularExpressions.Regex.Replace(contents, @"<(.[^>]*)>", "");
                contents = contents.Replace("&nbsp;", "");
                // Each comment becomes its own coloured block, followed by the user name and the
                // formatted date.
                contents = " <div style='background-color:#5e82d6;margin:5px;height:calc(100vh - 110px);'> " + contents + "&nbsp;&nbsp;" + "[" + userName + "]" + userName + "&nbsp;&nbsp;&nbsp;&nbsp;" + editDate + "</div>";
                outerHtml += contents;
            }

            if (WFVariable.lanType == LanType.繁体)
                CurrentUICulture = Language.Cht;
            else if (WFVariable.lanType == LanType.简体)
                CurrentUICulture = Language.Chs;
            else
                CurrentUICulture = Language.Eng;

            outerHtml += "</div>";
            outerHtml += "</div>";

            return outerHtml;
        }

        // 取得流程圖
        private string GetFlowDiagram(long runId)
        {
            // Only the heading depends on the culture; the diagram area is an empty, fixed
            // 1000x200 div with id svg_mind_graph and carries no content from the run.
            return @"<div style='height:auto;margin-left:300px;padding-left:10px;padding-right:10px;visibility:visible'><h4>" + StringLocalizer("流程图") + "： <div id='svg_mind_graph' style='background-color: rgb(255, 255, 255); border: 1px solid rgb(198, 204, 208);width:1000px;height:200px'></div></div>";

        }

        /// <summary>
        /// 创建流程历史文件
        /// </summary>
        public string GetPrcsDetail(DataTable dtbRunPrcs, int prcsId, string longDateTimePattern)
        {
            string _result;
            // A flow id of zero or below leaves flowName empty. A null FlowInfo makes OPAID 1,
            // which selects the default query and the OP_USER row layout.
            int flowId = WorkflowResourceService.GetFlowIdByPbomPrcsId(prcsId, "PRCS_ID");
            string flowName = flowId > 0 ? FlowInfo.GetFlowName(flowId.ParseToInt(0)) : "";
            FlowInfo flowInfo = FlowInfo.GetFlowByFlowId(flowId.ParseToInt(0));
            int OPAID = flowInfo == null ? 1 : flowInfo.OPAID;
            string flowSql = "select * from flow_base where prcs_id = @prcsId and isnull(is_opa,0) = 0 ";
            // OPAID -1 switches to the process-base table, naming steps through T_LA_Phrase and
            // computing a number as the highest processesIndex plus 10.
            if (OPAID == -1)
            { flowSql = @"select
                            id,name,(select displayNames from T_LA_Phrase where name = prcsNameValue and src =@flowName) prcs_base_name
                            ,(select max(processesIndex) + 10 from Prcs_OP_A_Process_Base where setWpa = 0 and flag = 1  and flowId = @flowId) as prcs_base_number, remark 
                            from Prcs_OP_A_Process_Base where setWpa = 0 and flag = 1 and prcsIndex<>'S' and flowId = @flowId and prcsId  = @prcsId"; }
            // All three parameters are always sent; the default flow_base query uses only @prcsId.
            string[] paramTwo = { "@flowId", "@prcsId", "@flowName" };
            // Values are matched by position to paramTwo: first @flowId, then @prcsId, then @flowName.
            string[] paramValueTwo = { workflowResource.CurrentFlowId.ParseToString(), prcsId.ParseToString(), flowName };

            // The step name and id come from the first row of dtbRunPrcs and are blank when it has
            // no rows. The current step name, flow name and initiator come from workflowResource,
            // and the next steps are listed through GetNextPrcsDetail.
            _result = @"<!DOCTYPE html><html><header><meta charset='UTF-8'></header>" + "<div style='height:auto;margin-left:300px;padding-left:10px;padding-right:10px;'><h4>" + StringLocalizer("步骤") + "：</h4><div>" + (dtbRunPrcs.Rows.Count > 0 ? dtbRunPrcs.Rows[0]["PRCS_NAME"] : "") + "</div>"
                + "<h4>" + StringLocalizer("当前步骤") + "：</h4><div>[" + (dtbRunPrcs.Rows.Count > 0 ? dtbRunPrcs.Rows[0]["PRCS_ID"] : "") + "]&nbsp;&nbsp;" + workflowResource.PrcsWc["CUR_PRCS_NAME"] + "</div>" +
                "<h4>" + StringLocalizer("转交步骤") + "(" + WorkflowResourceService.GetPrcsInfo(Convert.ToInt32(prcsId), "PRCS_DESC") + "):<button id='" + prcsId + "' include_path='" + WorkflowResourceService.GetPrcsInfo(Convert.ToInt32(prcsId), "INCLUDE_PATH") + "' type='button' onclick='PreviewWorkflow(this);' class='btn btn-success'>流程设计</button></h4>"
                + "<h5>[" + workflowResource.CurFlowName + "]" + GetNextPrcsDetail(flowSql, paramTwo, paramValueTwo) + "</h5></div>"

                + (dtbRunPrcs.ParseToInt() > 0 ? "<h4>" + StringLocalizer("流程发起人") + "：</h4>" + StringLocalizer("请于此签章") + "\n" + workflowResource.PrcsWc["BEGIN_USER_NAME"] + " " + workflowResource.PrcsWc["CREATE_TIME"] : "") + "</div>";


            string userList = "<table border='1px' cellspacing='0px' style='width:100%'>" + "<tr>" + "<th>NO.</th>" + "<th>" + StringLocalizer("交办人") + "</th>"
                + "<th>" + StringLocalizer("接收时间") + "</th>" + "<th>" + StringLocalizer("执行人") + "</th>" + "<th>" + StringLocalizer("耗时") + "</th>" + "</tr>";
            int num = 0;
            foreach (DataRow dr in dtbRunPrcs.Rows)
            {
                num = num + 1;
                // OPAID 1 or more shows OP_USER as assigner and TRANSACT_TIME in the time column;
                // OPAID 0 shows HOST_ID and RECEIVE_TIME. Other values add no row, though num
                // still advances. Both layouts compute the duration as TRANSACT_TIME minus
                // RECEIVE_TIME, and Convert.ToDateTime throws on a value it cannot parse.
                if (OPAID >= 1)
                {
                    // The literal 星期 is removed from the formatted date text.
                    userList += "<tr>"
                        + "<td>" + num + "</td>"
                        + "<td>[" + dr["OP_USER"] + "]" + WorkflowResourceService.GetUserName(dr["OP_USER"].ParseToString()) + "</td>"
                        + "<td>" + Convert.ToDateTime(dr["TRANSACT_TIME"].ParseToString()).ToString(longDateTimePattern).Replace("星期", "") + "</td>"
                        + "<td>[" + dr["USER_ID"] + "]" + WorkflowResourceService.GetUserName(dr["USER_ID"].ParseToString()) + "</td>"
                        + "<td width='100px'>" + TimeSpanFormat(Convert.ToDateTime(dr["TRANSACT_TIME"].ParseToString()) - Convert.ToDateTime(dr["RECEIVE_TIME"].ParseToString())) + "</td>"
                        + "</tr>";
                }
                else if (OPAID == 0)
                {
                    userList += "<tr>"
                        + "<td>" + num + "</td>"
                        + "<td>[" + dr["HOST_ID"] + "]" + WorkflowResourceService.GetUserName(dr["HOST_ID"].ParseToString()) + "</td>"
                        + "<td>" + Convert.ToDateTime(dr["RECEIVE_TIME"].ParseToString()).ToString(longDateTimePattern).Replace("星期", "") + "</td>"
                        + "<td>[" + dr["USER_ID"] + "]" + WorkflowResourceService.GetUserName(dr["USER_ID"].ParseToString()) + "</td>"
                        + "<td width='100px'>" + TimeSpanFormat(Convert.ToDateTime(dr["TRANSACT_TIME"].ParseToString()) - Convert.ToDateTime(dr["RECEIVE_TIME"].ParseToString())) + "</td>"
                        + "</tr>";
                }
            }
            userList += "</table>";
            _result += userList;
            _result += "</html>";

            return _result;
        }




        /// <summary>
        /// 转交步骤：按 sql（参数 names 依次取 values）查出的步骤名，以“、”连接
        /// </summary>
        private string GetNextPrcsDetail(string sql, string[] names, string[] values)
        {
            // Parameters are paired by index, so values must have at least as many entries as
            // names, or values[i] throws.
            DataTable dtb = Brasator.FlowCore.Data.SqlHelper.ExecuteDataset(global::FlowCore.DbConfig.ConnectionString, CommandType.Text, sql,
                names.Select((name, i) => new Microsoft.Data.SqlClient.SqlParameter(name, values[i])).ToArray()).Tables[0];
            // The displayed column is prcs_base_name if present, else name, else the first column.
            // Rows 'Approve' and 'Archive' give 'Approve、Archive'; no rows give an empty string.
            return string.Join("、", dtb.Rows.Cast<DataRow>().Select(dr => dtb.Columns.Contains("prcs_base_name") ? dr["prcs_base_name"].ParseToString() : dr[dtb.Columns.Contains("name") ? "name" : dtb.Columns[0].ColumnName].ParseToString()));
        }

        /// <summary>
        /// 时间显示格式
        /// </summary>
        private string TimeSpanFormat(TimeSpan span)
        {
            string _result = "";
            double _remain = 0.0;
            // Whole hours come first and the leftover fraction becomes minutes; under an hour the
            // total minutes are used instead. A 90-minute span gives 1 hour, then 0.5*60 = 30
            // minutes, so '1小时30分钟'.
            if (Math.Floor(span.TotalHours) > 0)
            {
                _result = Math.Floor(span.TotalHours).ToString() + StringLocalizer("小时");
                _remain = (span.TotalHours - Math.Floor(span.TotalHours)) * 60.0;
            }
            else
                _remain = span.TotalMinutes;
            // Minutes are rounded to a whole number and dropped when zero, so 20 seconds, a zero
            // span or a negative span all give an empty string, and exactly 2 hours gives just
            // '2小时'. Math.Round rounds halves to even, so 35.5 minutes shows as 36 and 36.5 also
            // as 36.
            if (Math.Round(_remain, 0) > 0)
                _result += Math.Round(_remain, 0).ToString() + StringLocalizer("分钟");
            return _result;
        }

        /// <summary>
        /// docx分页
        /// </summary>
        public string DocxPageBreak(string htmlCode, bool isPageBreak = true)
        {
            // The marker is an empty div with page-break-before, so anything appended after it
            // starts on a new page in Word. With isPageBreak false the input comes back unchanged.
            if (isPageBreak)
            {
                //設定匯出分頁
                htmlCode = htmlCode + "<div style='page-break-before: always;;'></div>";
            }
            return htmlCode;
        }

        public static string GetDocxCss()
        {
            // Later rules override earlier ones for the same properties, so tables end up full
            // width with separate borders and zero spacing. Cells get 15px padding with only top
            // and left borders.
            string CSS = @"<style>
                                table {
                                    width: 100%;
                                }
                                table {
                                    border-collapse: separate;
                                    border-spacing: 0;
                                }
                                table {
                                    display: table;
                                    border-collapse: separate;
                                    border-spacing: 0px;
                                }
                                * {
                                    -webkit-box-sizing: border-box;
                                       -moz-box-sizing: border-box;
                                            box-sizing: border-box;
                                }
                                th, td {
                                    padding: 15px;
                                    vertical-align: top;
                                    border-top: 1px solid #666;
                                    border-left: 1px solid #666;
                                    background: inherit;
                                }
                                tr {
                                    display: table-row;
                                    vertical-align: inherit;
                                    border-color: inherit;
                                    height: 40px;
                                }
                                th, td {
                                    display: table-cell;
                                    vertical-align: inherit;
                                }
                                .table > :not(caption) > * > *{
                                    background-color:transparent;
                                }
                            </style>";
            return CSS;
        }


    }

    /// <summary>
    /// Writes a .docx whose body is a single altChunk pointing at the HTML import part, so Word
    /// converts the HTML itself when it opens the file; this code does not build Word paragraphs.
    /// </summary>
    public class HtmlToOpenXml
    {

        public void Convert(HtmlToOpenXmlSettings convertSettings, string toFullPath, ref string convertError)
        {

            // WordprocessingDocument.Create overwrites any file already at the path.
            using (WordprocessingDocument doc = WordprocessingDocument.Create(toFullPath, WordprocessingDocumentType.Document))
            {
                MainDocumentPart mainPart = doc.AddMainDocumentPart();
                SectionProperties sectPr = null;
                bool isLandscape = convertSettings.Landscape;
                PageOrientationValues orient = isLandscape ? PageOrientationValues.Landscape : PageOrientationValues.Portrait;
                uint pageWidth, pageHeight;
                pageHeight = uint.MaxValue; pageWidth = uint.MaxValue;
                sectPr = new SectionProperties(new PageSize() { Width = pageWidth, Height = pageHeight, Orient = orient });

                //以公统一百为标准
                if (convertSettings.MarginTop >= 0 && convertSettings.MarginLeft >= 0 && convertSettings.MarginRight >= 0 && convertSettings.MarginBottom >= 0)
                    sectPr.Append(new PageMargin()
                    {
                        Top = (int)convertSettings.MarginTop * 100,
                        Left = (uint)(convertSettings.MarginLeft) * 100,
                        Right = (uint)(convertSettings.MarginRight) * 100,
                        Bottom = (int)convertSettings.MarginBottom * 100
                    });


                mainPart.Document = new Document(new Body());

                // The id given here becomes the part's relationship id and must equal altChunk.Id
                // below; otherwise the chunk refers to no part.
                OpenXmlPart chunk = mainPart.AddAlternativeFormatImportPart(AlternativeFormatImportPartType.Html, "AlId");
                // The HTML is stored as UTF-8 bytes.
                chunk.FeedData(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(convertSettings.HtmlCode)));

                AltChunk altChunk = new AltChunk();
                altChunk.Id = "AlId";

                //将htmlTag表示的文档信息添加到指定的mainDocumentPart中
                mainPart.Document.Body.Append(altChunk);

                // A save failure is recorded in convertError instead of propagating; exceptions
                // thrown earlier, such as from Create, still propagate.
                try
                {
                    mainPart.Document.Save();
                }
                catch (Exception ex)
                {
                    convertError = ex.Message;
                }
                finally
                {
                    doc.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// Defaults are A4, portrait, zero margins and empty HTML; ConvertHtmlToDocx sets only
    /// HtmlCode.
    /// </summary>
    public class HtmlToOpenXmlSettings
    {
        private string _pageSize = "A4";
        private bool _Landscape = false;
        private float _marginTop = 0.0f, _marginLeft = 0.0f, _marginRight = 0.0f, _marginBottom = 0.0f;
        private string _htmlCode = "";

        /// <summary>
        /// 紙張大小類型
        /// </summary>
        public string PageSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }

        /// <summary>
        /// 是否橫式列印
        /// </summary>
        public bool Landscape
        {
            get { return _Landscape; }
            set { _Landscape = value; }
        }


        /// <summary>
        /// 上端公分邊界
        /// </summary>
        public float MarginTop
        {
            get { return _marginTop; }
            set { _marginTop = value; }
        }
        /// <summary>
        /// 左邊公分邊界
        /// </summary>
        public float MarginLeft
        {
            get { return _marginLeft; }
            set { _marginLeft = value; }
        }
        /// <summary>
        /// 右邊公分邊界
        /// </summary>
        public float MarginRight
        {
            get { return _marginRight; }
            set { _marginRight = value; }
        }
        /// <summary>
        /// 下端公分邊界
        /// </summary>
        public float MarginBottom
        {
            get { return _marginBottom; }
            set { _marginBottom = value; }
        }
        /// <summary>
        /// 傳入欲轉換的Html碼
        /// </summary>
        public string HtmlCode
        {
            get { return _htmlCode; }
            set { _htmlCode = value; }
        }
    }
}
