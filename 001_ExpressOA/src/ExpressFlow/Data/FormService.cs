/*
 * Records files uploaded from form controls in org_attachment, replaces or merges a run's form
 * values in org_flow_run_data from a JSON object of field to value, and saves a user's e-signature
 * colour and tip size. Writes go through Execute, which uses the active transaction of the
 * AppDataHandler given to IncludeAdditionObject and otherwise runs on Funs.DB, so
 * IncludeAdditionObject must come before writes that belong in that transaction. SaveUploadFile
 * reads the stored file back through FileUploaderHandler to hash it before inserting its row.
 */
using System.Collections.Specialized;
using System.Data.Common;
using System.Globalization;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Brasator.FlowCore.Data;
using ExpressFlow.Shared.Objects;
using ExpressOA;
using ExpressOA.Data;
using Npgsql;

namespace ExpressFlow.Data
{
    /// <summary>
    /// 表单服务：表单控件上传的文件（附件表 org_attachment，类型 flow_image）、流程的表单数据（org_flow_run_data）、
    /// 用户的签章设置
    /// </summary>
    public class FormService
    {
        /// <summary>
        /// Type written on every row inserted here; DeleteUploadedFile removes only rows carrying
        /// it.
        /// </summary>
        private const string ATTACH_TYPE = "flow_image";

        /// <summary>
        /// 保存 JSON（@1）中各字段的值到流程（@0）的表单数据
        /// </summary>
        internal const string SAVE_ITEM_DATA = "INSERT INTO org_flow_run_data (run_id, item_id, item_data) SELECT @0, j.key, j.value FROM json_each_text(CAST(@1 AS json)) j"
            + " ON CONFLICT (run_id, item_id) DO UPDATE SET item_data = EXCLUDED.item_data";

        /// <summary>
        /// Null until IncludeAdditionObject is called; while null, Execute writes through Funs.DB.
        /// </summary>
        private AppDataHandler dataHandler;

        /// <summary>
        /// 名称等辅助功能
        /// </summary>
        public FormFunctions Functions { get; } = new FormFunctions();

        /// <summary>
        /// 其后的写入在该事务中进行，直到事务随其数据连接提交
        /// </summary>
        public void IncludeAdditionObject(AppDataHandler dataHandler, DbTransaction transaction)
        {
            // Only the handler is kept; the transaction argument is not stored, and Execute reads
            // the handler's ActiveTransaction on each call.
            this.dataHandler = dataHandler;
        }

        /// <summary>
        /// 执行语句（参数 @0、@1……），返回影响的行数；有未提交的事务时在事务中
        /// </summary>
        private int Execute(string sql, params object[] args)
        {
            // When the handler has no active transaction at the time of the call, the write goes
            // through Funs.DB instead.
            if (this.dataHandler?.ActiveTransaction is DbTransaction transaction)
            {
                using DbCommand command = transaction.Connection.CreateCommand();
                command.Transaction = transaction;
                command.CommandText = sql;
                for (int i = 0; i < args.Length; i++)
                {
                    // Parameter names "0", "1"… match @0, @1 in the SQL; null arguments are sent
                    // as DBNull.
                    command.Parameters.Add(new NpgsqlParameter(i.ToString(), args[i] ?? DBNull.Value));
                }
                return command.ExecuteNonQuery();
            }
            // Wraps the statement in a CTE with RETURNING 1 and counts its rows, so a DELETE that
            // removes 3 rows returns 3; sql must be one INSERT, UPDATE or DELETE that accepts a
            // RETURNING clause.
            return Convert.ToInt32(Funs.DB.ExecuteScalar("WITH w AS (" + sql + " RETURNING 1) SELECT count(*) FROM w", args));
        }

        /// <summary>
        /// 记下上传的文件：从存储读回文件算出哈希（SHA-256、SM3），写入附件表（编号为 attachId）
        /// </summary>
        public Response<AppOpenFile> SaveUploadFile(string attachId, string downloadUrl, StringDictionary openProperties)
        {
            try
            {
                // StringDictionary gives null for a missing key, so absent properties flow on as
                // null.
                string strUniqueFileName = openProperties["unique_file_name"];
                // The file is read in full to hash it; a storage error or disabled storage ends in
                // the catch below.
                byte[] arrData = new FileUploaderHandler().ReadAttachment(strUniqueFileName);
                AppFormFile formFile = new AppFormFile
                {
                    Id = attachId,
                    DisplayName = openProperties["display_name"],
                    UniqueFileName = strUniqueFileName,
                    DownloadUrl = downloadUrl,
                    SHAHash = Convert.ToHexStringLower(SHA256.HashData(arrData)),
                    SM3Hash = ESignDTO.Sm3Hex(arrData)
                };
                // upload_time is parsed with the invariant culture; a missing or unreadable value
                // falls back to the local current time, and the text is cast to timestamp in SQL.
                string strUploadTime = (DateTime.TryParse(openProperties["upload_time"], CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dtm) ? dtm : DateTime.Now)
                    .ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                // attachId fills both attachment_id and file_guid; an unreadable file_size such as
                // "abc" falls back to the length of the bytes read.
                this.Execute("INSERT INTO org_attachment (attachment_id, file_guid, attach_type, name, file_path, content_type, content_length, user_id, user_name, dept_name, add_time, sha_hash, sm3_hash)"
                    + " VALUES (@0, @0, @1, @2, @3, @4, @5, @6, @7, @8, CAST(@9 AS timestamp), @10, @11)",
                    attachId, ATTACH_TYPE, formFile.DisplayName, strUniqueFileName, openProperties["content_type"], long.TryParse(openProperties["file_size"], out long lngSize) ? lngSize : arrData.LongLength,
                    openProperties["upload_by_id"], openProperties["upload_by_name"], openProperties["upload_by_l1"], strUploadTime, formFile.SHAHash, formFile.SM3Hash);
                return new Response<AppOpenFile> { Status = true, Result = new AppOpenFile { FormFile = formFile } };
            }
            catch (Exception ex) when (ex is Amazon.S3.AmazonS3Exception or DbException or InvalidOperationException)
            {
                // Only S3, database and invalid-operation errors become a failed Response; any
                // other exception propagates.
                return new Response<AppOpenFile> { Status = false, Message = ex.Message };
            }
        }

        /// <summary>
        /// 删除上传文件的记录
        /// </summary>
        public bool DeleteUploadedFile(string attachId, out string errMessage)
        {
            errMessage = string.Empty;
            // Only the table row is removed; the stored object is left. Zero deleted rows gives
            // false with a message.
            if (this.Execute("DELETE FROM org_attachment WHERE file_guid = @0 AND attach_type = @1", attachId ?? "", ATTACH_TYPE) == 0)
            {
                errMessage = "no such file";
                return false;
            }
            return true;
        }

        /// <summary>
        /// 流程的表单数据改为该 JSON（字段 → 值）：JSON 中没有的字段删去
        /// </summary>
        public void UpdateItemData(long runId, string itemData)
        {
            // Fields missing from the JSON are deleted first, then the rest are upserted: rows a,
            // b, c with {"a":"1","d":"2"} leave a updated, d added, b and c gone. The two
            // statements form one unit only inside a supplied transaction.
            this.Execute("DELETE FROM org_flow_run_data WHERE run_id = @0 AND item_id NOT IN (SELECT key FROM json_each_text(CAST(@1 AS json)))", runId, itemData);
            this.UpdateExtendedData(runId, itemData);
        }

        /// <summary>
        /// 保存 JSON 中各字段的值（其余字段不变）
        /// </summary>
        public void UpdateExtendedData(long runId, string extendedData)
        {
            // json_each_text yields each value as text, so a nested object is stored as its JSON
            // text; rows are upserted per run and field.
            this.Execute(SAVE_ITEM_DATA, runId, extendedData);
        }

        /// <summary>
        /// 保存用户（登录帐号）的签章颜色（#RRGGBB）与笔迹大小（1-99）；不合格式的值不保存
        /// </summary>
        public void UpdateESignWritingColor(string color, string tipSize, string actorId, string actorName)
        {
            // "#a1b2c3" with "12" is saved as "#A1B2C3" and "12"; "red" or a size of 0 saves
            // nothing and raises no error.
            if (Regex.IsMatch(color ?? "", "^#[0-9A-Fa-f]{6}$") && int.TryParse(tipSize, out int intTipSize) && intTipSize >= 1 && intTipSize <= 99)
            {
                UserDao.SetESignConfig(actorId, color.ToUpperInvariant(), intTipSize.ToString());
            }
        }
    }

    /// <summary>
    /// 表单服务的辅助功能
    /// </summary>
    public class FormFunctions
    {
        /// <summary>
        /// 用户（org_user.id，逗号分隔）的姓名，逗号分隔
        /// </summary>
        public string GetUserNamesString(string userIds, int locationId)
        {
            return VDMS.Workflow.Library.GetNames.GetUserNames("", userIds);
        }
    }
}
