/*
 * Shows one email to the signed-in user and marks it read. OnGet loads the email by the bound id,
 * with its sender and recipient names, but only when the user is its recipient, its sender or in
 * its cc ids. It then builds HTML attachment links into strAttach from the sys_file rows for the
 * email's file id. Last, it sets read_flag to 'Y' when the user is the recipient. All queries
 * share one connection, so each reader is closed before the next command runs.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;
using Npgsql;
using NpgsqlTypes;
using ExpressOA.Base;

namespace ExpressOA.Pages.mobile.web.office.email
{
    [Authorize]
    public class itemModel : PageModel
    {
        #region " Construction Function "
        private readonly IStringLocalizer<itemModel> _stringLocalizer;
        public itemModel(IStringLocalizer<itemModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        #endregion

        #region " Class Variable "
        public string strTitle;
        public string strReadFlag;
        public string strSubject;
        public string strToName;
        public string strSendTime;
        public string strEmailContent;
        public string strAttach;
        public string strMenu;
        public string strMessage;
        #endregion

        #region " Page Variable "
        /// <summary>
        /// Bound on GET as well as POST, so the email to show comes from the "id" value in the
        /// request.
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intEmailId { get; set; }
        #endregion

        #region " Object Variable "

        /// <summary>
        /// Set at the start of OnGet and used as the user id in both the access check and the
        /// read-flag update.
        /// </summary>
        private long intUserId;

        #endregion

        #region " Page GET/POST 请求处理程序 "

        public void OnGet()
        {
            intUserId = ExpressOA.Base.Common.ConvertStrToInt(ExpressOA.Base.Common.getUserId(this.HttpContext),0);
            string connectionString = ExpressOA.Base.Common.InitConnectString();

            string sqlString;

            string strFromName;

            NpgsqlConnection connection = new NpgsqlConnection(connectionString);
            NpgsqlDataAdapter sqlDataAdapter = new NpgsqlDataAdapter();
            //  retrieve the email content
            

            try
            {
                connection.Open();

                // A row comes back only if both users exist in asset_user and the current user is
                // the recipient, the sender, or found in cc_user_id as the id wrapped in commas.
                // With cc_user_id ",7,12," user 12 matches through ",12," while user 2 does not
                // match inside 12.
                sqlString = " select isnull(a.id,'1') as id, isnull(a.subject, '') as subject, a.send_time, a.email_content, b.name as from_name, c.name as to_name, a.read_flag, file_id " +
                    " from office_email a, asset_user b, asset_user c" +
                            " where a.id = @id" +
                            " and a.from_user_id = b.id and a.to_user_id = c.id" +
                            " and (a.to_user_id = @to_user_id or a.from_user_id = @from_user_id or charindex(concat(',',@to_user_id1,','),a.cc_user_id)>0)";

                // The same user id is bound three times under separate names, one for each place
                // it appears in the query.
                NpgsqlCommand sqlCommand = new NpgsqlCommand(sqlString, connection)
                {
                    Parameters = {
                        new NpgsqlParameter("@id", NpgsqlDbType.Bigint)
                        {
                            Value = intEmailId
                        },
                        new NpgsqlParameter("@to_user_id", NpgsqlDbType.Bigint)
                        {
                            Value = intUserId
                        },
                        new NpgsqlParameter("@from_user_id", NpgsqlDbType.Bigint)
                        {
                            Value = intUserId
                        },
                        new NpgsqlParameter("@to_user_id1", NpgsqlDbType.Bigint)
                        {
                            Value = intUserId
                        }
                    }
                };
                NpgsqlDataReader sqlDataReader = sqlCommand.ExecuteReader();

                // With no matching row nothing is loaded and the attachment step is skipped, but
                // the read-flag update below still runs.
                if (sqlDataReader.Read())
                {
                    strSubject = sqlDataReader["subject"].ToString();
                    strToName = sqlDataReader["to_name"].ToString();
                    strFromName = sqlDataReader["from_name"].ToString();
                    strSendTime = Base.Common.FormatDateTime(sqlDataReader["send_time"],"yyyy-MM-dd HH:mm");
                    strReadFlag = sqlDataReader["read_flag"].ToString();
                    strEmailContent = sqlDataReader["email_content"].ToString();

                    // A file id of 0 means the email has no attachments, and the file lookup below
                    // is skipped.
                    long intFileId = (long)sqlDataReader["file_id"];

                    // Closed here because the attachment query reuses this connection, which
                    // cannot run another command while a reader is still open on it.
                    sqlDataReader.Close();
                    sqlDataReader.Dispose();

                    //
                    // sql to search the file based on file id and create association
                    //

                    if (intFileId != 0)
                    {
                        // Each sys_file row for the file id is joined to sys_ufile to get the
                        // real_name used as the label of the share link.
                        sqlString = " select a.filename,a.file_path,a.dravavan_store_url,a.aws_store_url,a.filesize,b.real_name " +
                            " from sys_file a, sys_ufile b " +
                                            " where a.ufile_id = b.ufile_id " +
                                            " and a.file_id = @id";
                        sqlCommand = new NpgsqlCommand(sqlString, connection)
                        {
                            Parameters = {
                                new NpgsqlParameter("@id", NpgsqlDbType.Bigint)
                                {
                                    Value = intFileId
                                }
                            }
                        };

                        sqlDataAdapter = new NpgsqlDataAdapter(sqlCommand);
                        DataSet ds = new DataSet();
                        sqlDataAdapter.Fill(ds);

                        // Counted once for the whole file id and used for the share link added
                        // after each row's stored entries.
                        long attachCount = Base.Common.fileCount(intFileId.ToString());
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            foreach (DataRow rowFileInfo in ds.Tables[0].Rows)
                            {
                                string strFilePath = rowFileInfo["file_path"].ToString();
                                // Rows whose file_path is "utest" are shown inline as an image.
                                // The filename becomes the src after parentheses and apostrophes
                                // are percent-encoded and the result is HTML-encoded.
                                if (strFilePath == "utest")
                                {
                                    strAttach += "<p><img src=\"" + System.Net.WebUtility.HtmlEncode(rowFileInfo["filename"].ToString().Replace("(", "%28").Replace(")", "%29").Replace("'", "%27")) + "\"></p>";
                                }
                                else
                                {
                                    // dravavan_store_url holds entries separated by ';', each with
                                    // comma-separated parts. Part 0 is the key passed to
                                    // fileEmailLinks, and parts 1 and 2 give the .jpg and .png
                                    // names, so every non-empty entry needs at least three parts.
                                    string[] arrDravavanUrl = rowFileInfo["dravavan_store_url"].ToString().Split(";");
                                    for (int j = 0; j <= arrDravavanUrl.Length - 1; j++)
                                    {
                                        // Empty entries, such as the one after a trailing ';', are
                                        // skipped, but j still counts them.
                                        if (!String.IsNullOrEmpty(arrDravavanUrl[j]))
                                        {
                                            string[] arrDravavanKeys = arrDravavanUrl[j].Split(",");

                                            long intFileSize = ExpressOA.Base.Common.ConvertStrToLong(rowFileInfo["filesize"].ToString(), 0);
                                            string strThumbHeight = "";
                                            string strThumbWidth = "";
                                            // Files smaller than file_thumb_size use the image
                                            // names as stored, and larger ones use the .thumb.
                                            // variants. For an entry "k,a,b" that gives a.jpg and
                                            // b.png, or a.thumb.jpg and b.thumb.png.
                                            if (intFileSize < ExpressOA.Base.Common.file_thumb_size)
                                            {
                                                strThumbHeight = arrDravavanKeys[1] + ".jpg";
                                                strThumbWidth = arrDravavanKeys[2] + ".png";
                                            }
                                            else
                                            {
                                                strThumbHeight = arrDravavanKeys[1] + ".thumb.jpg";
                                                strThumbWidth = arrDravavanKeys[2] + ".thumb.png";
                                            }

                                            var fileHttps = ExpressOA.Base.Common.fileHttps.Trim();
                                            var dravavanThumbServer1 = ExpressOA.Base.Common.dravavanThumbServer1.Trim();

                                            // Entries alternate by position: even j gets only the
                                            // fileHttps prefix, and odd j also gets
                                            // dravavanThumbServer1. Skipped empty entries still
                                            // shift this alternation.
                                            if (j % 2 == 0)
                                            {
                                                strThumbHeight = fileHttps + strThumbHeight;
                                                strThumbWidth = fileHttps + strThumbWidth;
                                            }
                                            else
                                            {
                                                strThumbHeight = fileHttps + dravavanThumbServer1 + strThumbHeight;
                                                strThumbWidth = fileHttps + dravavanThumbServer1 + strThumbWidth;
                                            }

                                            long intDravavanAtt = Base.Common.fileCount(intFileId.ToString());
                                            // The size label is the raw filesize with "KB"
                                            // appended, so 120 shows as 120KB. The link then
                                            // passes through FileSplit before it is added to
                                            // strAttach.
                                            var strAttach1 = Base.Common.fileEmailLinks(intDravavanAtt, arrDravavanKeys[0], rowFileInfo["filename"].ToString(), strThumbHeight, strThumbWidth, rowFileInfo["filesize"].ToString() + "KB");
                                            strAttach += Base.Common.FileSplit(strAttach1);
                                        }
                                    }

                                    // After the stored entries, each row also gets a link keyed
                                    // "10_" plus the file id, labelled with real_name and given
                                    // attachCount.
                                    var basePath = Base.Common.getAppSetting("BasePath");
                                    string sharefilePathDomain = (string)Base.Common.getAppSetting("sharefile_path_domain_" + basePath);
                                    if (sharefilePathDomain != "")
                                    {
                                        strAttach += Base.Common.fileEmailLinks(attachCount, "10_" + intFileId.ToString(), rowFileInfo["real_name"].ToString());
                                    }
                                    else
                                    {
                                        strAttach += Base.Common.fileEmailLinks(attachCount, "10_" + intFileId.ToString(), rowFileInfo["real_name"].ToString());
                                    }
                                }
                            }
                        }
                        ds.Dispose();
                    }
                }
                sqlDataReader.Close();

                //
                // sql statement to change email status
                //

                sqlString = "with u as (update office_email set read_flag = 'Y' " +
                                "where id = @id " +
                                "and to_user_id = @to_user_id " +
                                " returning 1) select count(*)::int from u";
                // The update matches only when the current user is the recipient, so a sender or
                // cc reader leaves read_flag as it was. The CTE yields one row per updated email,
                // so the count is 1 or 0. strReadFlag was read before this, so the page shows the
                // flag as it stood before this visit.
                sqlCommand = new NpgsqlCommand(sqlString, connection)
                {
                    Parameters = {
                        new NpgsqlParameter("@id", NpgsqlDbType.Bigint)
                        {
                            Value = intEmailId
                        },
                        new NpgsqlParameter("@to_user_id", NpgsqlDbType.Bigint)
                        {
                            Value = intUserId
                        }
                    }
                };
                int j1 = (int)sqlCommand.ExecuteScalar();
                connection.Close();

            }
            catch (Exception ex)
            {
                connection.Close();
                connection.Dispose();
                throw ex;
            }

            // Title and menu are set only after all the database work above has finished without
            // throwing.
            strTitle = _stringLocalizer["邮件内容"];
            strMenu = _stringLocalizer["邮件"];
        }
        #endregion
    }
}
