/*
 * Moves flow type definitions between the page model ExpressOA.Model.FlowType, the library's
 * FlowTypeData and FlowProcessData records, and DataRows that come from FlowTypeDao and
 * FlowProcessDao or from XML. Cloning and importing follow the same path: read rows, convert them
 * with ToFlowTypeData and ToFlowProcessData, then insert each step under the target flow id
 * through InsertProcess. The Str, Int, NullableInt and Bool readers let one set of converters
 * accept both typed database rows and the all-string rows that DataSet.ReadXml infers from
 * ExportXml's output. For a missing column or a null value, those readers give null, 0 or false.
 */
using Brasator.FlowCore;

namespace ExpressOA.Code
{
    /// <summary>
    /// 流程类型：新建、读取、复制、导出与导入（经库中的 FlowTypeDao、FlowProcessDao）
    /// </summary>
    public static class FlowTypeService
    {
        /// <summary>
        /// 新建流程类型，返回新流程的编号
        /// </summary>
        public static int InsertFlowType(ExpressOA.Model.FlowType flowType)
        {
            // FLOW_TYPE and AUTO_COUNTER are ints on the model and strings on FlowTypeData, so
            // they are written with ToString, e.g. 2 becomes "2"; FlowTypeData members not set
            // here, such as ManageUser, QueryUser, TitleItem and QueryItem, keep their defaults.
            return FlowTypeDao.Insert(new FlowTypeData
            {
                FlowName = flowType.FLOW_NAME, FlowSort = flowType.SORT_ID, FlowNo = flowType.FLOW_NO, FlowType = flowType.FLOW_TYPE.ToString(),
                SubFlow = flowType.SUBFLOW, FormId = flowType.FORM_ID, FormId2 = flowType.FORM_ID2, FormId3 = flowType.FORM_ID3, AutoName = flowType.AUTO_NAME,
                AutoLen = flowType.AUTO_LEN, AutoCounter = flowType.AUTO_COUNTER.ToString(), AutoEdit = flowType.AUTO_EDIT, NewUser = flowType.NEW_USER,
                NewDept = flowType.NEW_DEPT, RuleOther = flowType.RULE_OTHER, FlowDesc = flowType.FLOW_DESC, FlowDoc = flowType.FLOW_DOC,
                CopyFlag = flowType.COPY_FLAG, QueryExcel = flowType.QUERY_EXCEL, Pindx = flowType.PINDX, PrintModel = flowType.PRINT_MODEL,
                DocxSplitPrint = flowType.DOCX_SPLIT_PRINT, PdfSplitPrint = flowType.PDF_SPLIT_PRINT, PrintTemplateSignature = flowType.PRINT_TEMPLATE_SIGNATURE,
                PrintTemplateAttach = flowType.PRINT_TEMPLATE_ATTACH, PrintTemplateComment = flowType.PRINT_TEMPLATE_COMMENT,
                PrintTemplateDiagram = flowType.PRINT_TEMPLATE_DIAGRAM
            });
        }

        /// <summary>
        /// 读取流程类型，同时给出名称与说明；没有该流程时返回 null，名称与说明为空
        /// </summary>
        public static ExpressOA.Model.FlowType GetFlowTypeModel(int flowId, ref string flowName, ref string flowDesc)
        {
            DataTable table = FlowTypeDao.SelectByFlowId(flowId);
            // For an unknown id, both out values are reset to empty strings rather than left as
            // the caller passed them.
            if (table.Rows.Count == 0)
            {
                flowName = "";
                flowDesc = "";
                return null;
            }
            // Only the first returned row is used.
            FlowTypeData data = ToFlowTypeData(table.Rows[0]);
            flowName = data.FlowName;
            flowDesc = data.FlowDesc;
            // FLOW_TYPE and AUTO_COUNTER are parsed back from strings, and anything non-numeric,
            // such as null or "", gives 0; SORT_NAME is read straight from the row, not through
            // Str, so the query result must carry a sort_name column (a DBNull there becomes "").
            return new ExpressOA.Model.FlowType
            {
                FLOW_ID = data.FlowId, FLOW_NAME = data.FlowName, SORT_ID = data.FlowSort, FLOW_NO = data.FlowNo,
                FLOW_TYPE = int.TryParse(data.FlowType, out int intFlowType) ? intFlowType : 0, SUBFLOW = data.SubFlow, FORM_ID = data.FormId,
                FORM_ID2 = data.FormId2, FORM_ID3 = data.FormId3, AUTO_NAME = data.AutoName, AUTO_LEN = data.AutoLen,
                AUTO_COUNTER = int.TryParse(data.AutoCounter, out int intCounter) ? intCounter : 0, AUTO_EDIT = data.AutoEdit, NEW_USER = data.NewUser,
                NEW_DEPT = data.NewDept, RULE_OTHER = data.RuleOther, FLOW_DESC = data.FlowDesc, FLOW_DOC = data.FlowDoc, COPY_FLAG = data.CopyFlag,
                QUERY_EXCEL = data.QueryExcel, PINDX = data.Pindx, PRINT_MODEL = data.PrintModel, DOCX_SPLIT_PRINT = data.DocxSplitPrint,
                PDF_SPLIT_PRINT = data.PdfSplitPrint, PRINT_TEMPLATE_SIGNATURE = data.PrintTemplateSignature, PRINT_TEMPLATE_ATTACH = data.PrintTemplateAttach,
                PRINT_TEMPLATE_COMMENT = data.PrintTemplateComment, PRINT_TEMPLATE_DIAGRAM = data.PrintTemplateDiagram,
                SORT_NAME = Convert.ToString(table.Rows[0]["sort_name"])
            };
        }

        /// <summary>
        /// 流程的步骤数
        /// </summary>
        public static long GetFlowProcessCount(int flowId)
        {
            // Every step row of the flow is loaded only to be counted; the count is 0 when the
            // flow has no steps or does not exist.
            return FlowProcessDao.SelectByFlowId(flowId).Rows.Count;
        }

        /// <summary>
        /// 流程中步骤编号为 prcsId 的步骤；没有时为 null
        /// </summary>
        public static DataRow GetProcessRow(int flowId, int prcsId)
        {
            // Matches on prcs_id, the step number inside the flow, not on the process_id row key;
            // all steps are loaded and scanned in order, so the first match wins.
            return FlowProcessDao.SelectByFlowId(flowId).AsEnumerable().FirstOrDefault(row => Convert.ToInt32(row["prcs_id"]) == prcsId);
        }

        /// <summary>
        /// 编号列表（逗号分隔）写为保存的格式 ",1,5,"；没有编号时为 null
        /// </summary>
        public static string WrapIds(string strIds)
        {
            // RemoveEmptyEntries with TrimEntries drops blanks, e.g. " 1, 5,,1 " splits to 1, 5,
            // 1, and Distinct removes the second 1, giving ",1,5,"; null, "" or "," give null.
            string[] arrId = (strIds ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            return arrId.Length == 0 ? null : "," + string.Join(",", arrId.Distinct()) + ",";
        }

        /// <summary>
        /// 编号列表（逗号分隔）中各用户的姓名，按 UserExtend.GetReplaceUserIdToEnd 的顺序；找不到的用户略去
        /// </summary>
        public static IEnumerable<string> UserNames(string strUserIds)
        {
            // The ids and their order come from GetReplaceUserIdToEnd; the name lookup is
            // deferred, so each enumeration runs one Users query per id, and ids with no matching
            // user yield null and are filtered out.
            return Brasator.FlowCore.Service.UserExtend.GetReplaceUserIdToEnd(strUserIds).Select(id => Brasator.FlowCore.Service.DB._FlowContext.Users.Where(x => x.UserId == id).Select(x => x.UserName).FirstOrDefault()).Where(x => x != null);
        }

        /// <summary>
        /// 复制流程类型（设定、表单、人员与全部步骤），返回新流程的编号
        /// </summary>
        public static int CloneFlowType(int flowId, string flowName, string flowNo)
        {
            // The source flow must exist, since Rows[0] of an empty result throws; only name and
            // number are replaced, and every other value read from the row stays in data.
            FlowTypeData data = ToFlowTypeData(FlowTypeDao.SelectByFlowId(flowId).Rows[0]);
            data.FlowName = flowName;
            data.FlowNo = flowNo;
            int newFlowId = FlowTypeDao.Insert(data);
            // Title and query items are written with separate updates after the insert, because
            // they need the id that Insert returned.
            FlowTypeDao.UpdateTitleItem(newFlowId, data.TitleItem);
            FlowTypeDao.UpdateQueryItem(newFlowId, data.QueryItem);
            // Each source step is converted and inserted under newFlowId through InsertProcess,
            // which also clears its PrcsGuid.
            foreach (DataRow row in FlowProcessDao.SelectByFlowId(flowId).Rows)
            {
                InsertProcess(ToFlowProcessData(row), newFlowId);
            }
            return newFlowId;
        }

        /// <summary>
        /// 流程定义的 XML：表 flow_type_data（一行）与 flow_process（各步骤）
        /// </summary>
        public static string ExportXml(int flowId)
        {
            DataSet dataSet = new DataSet("flow");
            // Copy gives tables that this DataSet can own and rename without renaming the tables
            // the DAOs returned; the DataSet name "flow" becomes the XML root element.
            DataTable flowType = FlowTypeDao.SelectByFlowId(flowId).Copy();
            flowType.TableName = "flow_type_data";
            DataTable flowProcess = FlowProcessDao.SelectByFlowId(flowId).Copy();
            flowProcess.TableName = "flow_process";
            dataSet.Tables.Add(flowType);
            dataSet.Tables.Add(flowProcess);
            // GetXml writes data without a schema, so ImportXml reads every value back as a
            // string, and DBNull values are left out of the XML.
            return dataSet.GetXml();
        }

        /// <summary>
        /// 把导出的 XML 导入到流程 flowId：设定、标题与查询字段及全部步骤（原有步骤删除）；
        /// isUserOn 时同时导入新建、管理、查询人员及步骤的经办人，否则步骤不带经办人。
        /// XML 中没有流程定义时返回 false
        /// </summary>
        public static bool ImportXml(int flowId, Stream xml, bool isUserOn)
        {
            DataSet dataSet = new DataSet();
            dataSet.ReadXml(xml);
            // Returns false before anything changes when the definition table is missing or empty,
            // e.g. XML that holds only flow_process rows.
            if (!dataSet.Tables.Contains("flow_type_data") || dataSet.Tables["flow_type_data"].Rows.Count == 0)
            {
                return false;
            }
            FlowTypeData data = ToFlowTypeData(dataSet.Tables["flow_type_data"].Rows[0]);
            // The flow id from the XML is discarded, and the settings are written to the target
            // flowId.
            data.FlowId = flowId;
            FlowTypeDao.ImportUpdate(data);
            // New, manage and query users are written through their own updates, and only when
            // isUserOn is true.
            if (isUserOn)
            {
                FlowTypeDao.UpdateNewPriv(flowId, data.NewUser, data.NewDept);
                FlowTypeDao.UpdateManageUser(flowId, data.ManageUser);
                FlowTypeDao.UpdateQueryUser(flowId, data.QueryUser);
            }
            // All existing steps of the target are deleted by process_id before the imported steps
            // are inserted, so XML without a flow_process table leaves the flow with no steps.
            foreach (DataRow row in FlowProcessDao.SelectByFlowId(flowId).Rows)
            {
                FlowProcessDao.Delete(Convert.ToInt32(row["process_id"]));
            }
            if (dataSet.Tables.Contains("flow_process"))
            {
                foreach (DataRow row in dataSet.Tables["flow_process"].Rows)
                {
                    FlowProcessData process = ToFlowProcessData(row);
                    // Without isUserOn, the step's handler users, departments and auto-user
                    // settings are cleared, so imported steps carry none from the XML.
                    if (!isUserOn)
                    {
                        process.PrcsUser = null;
                        process.PrcsDept = null;
                        process.AutoUserOp = null;
                        process.AutoUser = null;
                    }
                    InsertProcess(process, flowId);
                }
            }
            return true;
        }

        /// <summary>
        /// Shared by cloning and importing: it reassigns the step to flowId and clears PrcsGuid so
        /// the new step does not keep the source value; steps with a FormsId go through
        /// InsertWithOpenForms and the others through Insert.
        /// </summary>
        private static void InsertProcess(FlowProcessData process, int flowId)
        {
            process.FlowId = flowId;
            process.PrcsGuid = null;
            if (process.FormsId.HasValue)
            {
                FlowProcessDao.InsertWithOpenForms(process);
            }
            else
            {
                FlowProcessDao.Insert(process);
            }
        }

        /// <summary>
        /// Returns null both when the column is absent, as happens for a column whose values were
        /// all null in exported XML, and when the value is DBNull; anything else goes through
        /// Convert.ToString.
        /// </summary>
        private static string Str(DataRow row, string column)
        {
            return row.Table.Columns.Contains(column) && row[column] != DBNull.Value ? Convert.ToString(row[column]) : null;
        }

        private static int Int(DataRow row, string column)
        {
            // Null, "" and non-integers give 0, e.g. "12" gives 12, but "12.5" or "abc" give 0.
            return int.TryParse(Str(row, column), out int value) ? value : 0;
        }

        private static int? NullableInt(DataRow row, string column)
        {
            // Works like Int, but an absent or unparsable value stays null instead of 0; it is
            // used for forms_id and time_out, so InsertProcess can tell apart a step without
            // forms.
            return int.TryParse(Str(row, column), out int value) ? value : null;
        }

        private static bool Bool(DataRow row, string column)
        {
            // Accepts "True" from Convert.ToString of a database bool, "true" from XML, and "1";
            // any other text, such as "TRUE" or null, gives false.
            return Str(row, column) is "True" or "true" or "1";
        }

        /// <summary>
        /// 流程类型的一行（数据库或 XML）转为流程类型数据
        /// </summary>
        public static FlowTypeData ToFlowTypeData(DataRow row)
        {
            // Serves both database rows and rows inferred from exported XML; every value goes
            // through the readers above, so a missing column gives null for text and 0 for
            // numbers.
            return new FlowTypeData
            {
                FlowId = Int(row, "flow_id"), FlowSort = Int(row, "sort_id"), FlowNo = Str(row, "flow_no"), FlowName = Str(row, "flow_name"),
                FlowType = Str(row, "flow_type"), FormId = Int(row, "form_id"), FormId2 = Int(row, "form_id2"), FormId3 = Int(row, "form_id3"),
                SubFlow = Str(row, "subflow"), AutoName = Str(row, "auto_name"), AutoCounter = Str(row, "auto_counter"), AutoLen = Int(row, "auto_len"),
                AutoEdit = Str(row, "auto_edit"), AutoSn = Int(row, "auto_sn"), NewUser = Str(row, "new_user"), NewDept = Str(row, "new_dept"),
                ManageUser = Str(row, "manage_user"), QueryUser = Str(row, "query_user"), TitleItem = Str(row, "title_item"), QueryItem = Str(row, "query_item"),
                RuleOther = Str(row, "rule_other"), FlowDesc = Str(row, "flow_desc"), FlowDoc = Str(row, "flow_doc"), CopyFlag = Int(row, "copy_flag"),
                QueryExcel = Int(row, "query_excel"), Pindx = Int(row, "pindx"), PrintModel = Int(row, "print_model"),
                DocxSplitPrint = Int(row, "docx_split_print"), PdfSplitPrint = Int(row, "pdf_split_print"),
                PrintTemplateSignature = Int(row, "print_template_signature"), PrintTemplateAttach = Int(row, "print_template_attach"),
                PrintTemplateComment = Int(row, "print_template_comment"), PrintTemplateDiagram = Int(row, "print_template_diagram")
            };
        }

        /// <summary>
        /// 步骤的一行（数据库或 XML）转为步骤数据
        /// </summary>
        public static FlowProcessData ToFlowProcessData(DataRow row)
        {
            // Follows the same rules as ToFlowTypeData; forms_id and time_out can stay null
            // through NullableInt, and forms_attach and top_default become bools through Bool.
            return new FlowProcessData
            {
                ProcessId = Int(row, "process_id"), FlowId = Int(row, "flow_id"), PrcsId = Int(row, "prcs_id"), PrcsName = Str(row, "prcs_name"),
                PrcsGuid = Str(row, "prcs_guid"), FormsTitle = Str(row, "forms_title"), FormsId = NullableInt(row, "forms_id"),
                FormsVerifyType = Str(row, "forms_verify_type"), FormsBeginUser = Str(row, "forms_begin_user"), FormsRandom = Str(row, "forms_random"),
                FormsAttach = Bool(row, "forms_attach"), ApprovalField = Str(row, "approval_field"), PrcsItem = Str(row, "prcs_item"),
                AutoItem = Str(row, "auto_item"), HiddenItem = Str(row, "hidden_item"), PrcsUser = Str(row, "prcs_user"), PrcsDept = Str(row, "prcs_dept"),
                PrcsTo = Str(row, "prcs_to"), SetLeft = Int(row, "set_left"), SetTop = Int(row, "set_top"), ConditionIn = Str(row, "condition_in"),
                ConditionInFormula = Str(row, "condition_in_formula"), ConditionOut = Str(row, "condition_out"),
                ConditionOutFormula = Str(row, "condition_out_formula"), ConditionDesc = Str(row, "condition_desc"), Comment = Int(row, "comment"),
                TurnPriv = Int(row, "turn_priv"), UserFilter = Int(row, "user_filter"), AutoType = Int(row, "auto_type"), UserLock = Int(row, "user_lock"),
                TopDefault = Bool(row, "top_default"), AutoUserOp = Str(row, "auto_user_op"), AutoUser = Str(row, "auto_user"),
                TimeOut = NullableInt(row, "time_out"), AllowBack = Int(row, "allow_back"), AttachPriv = Str(row, "attach_priv")
            };
        }
    }
}
