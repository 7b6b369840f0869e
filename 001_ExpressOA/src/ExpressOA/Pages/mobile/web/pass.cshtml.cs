/*
 * Lets the signed-in user change their password under the CHPWD strength rules stored in
 * account_lockrule. OnGet first runs the password-validity check, then loads those rules into the
 * sec* fields and builds the rule text for the page. OnPost calls OnGet again so the same fields
 * are set before it validates. For the change_pass action it checks the new password against the
 * rules and verifies the old password, using the stored SHA value when there is one and the pass
 * hash otherwise. It then writes both new hashes and keeps the previous pass hash in oldpass.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;
using Npgsql;
using System.Text;
using ExpressOA.Base;
using ExpressOA.Code;

namespace ExpressOA.Pages.mobile.web
{
    /// <summary>
    /// Posts must carry a valid anti-forgery token, and both handlers require an authenticated
    /// user.
    /// </summary>
    [ValidateAntiForgeryToken]
    [Authorize]
    public class passModel : PageModel
    {
        #region " Construction Function "
        private readonly IStringLocalizer<passModel> _stringLocalizer;
        public passModel(IStringLocalizer<passModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        #endregion

        #region " Object Variable "
        private string strSql;
        private string strWhere;

        private string strPassMd5;
        private string strPassSha1;
        private string strPassSha256;
        #endregion

        #region " Class Variable "
        /// <summary>
        /// Filled by OnGet from account_lockrule; any rule missing from the table stays false or 0.
        /// </summary>
        public bool secPassComplexity;
        public int secPassMin;
        public int secPassMax;
        public bool secPassMustChar;
        public bool secPassMustNum;
        public bool secPassMustSpecial;
        public string strPassRule;
        public string strLastChangePass;
        public string strMenu;
        public string strPrompt;
        public string strMessage;
        #endregion

        #region " Page Variable "
        [BindProperty(Name = "action", SupportsGet = true)]
        public string strAction { get; set; }

        [BindProperty]
        public string strOldPass { get; set; }
        [BindProperty]
        public string strOldPassSha { get; set; }
        [BindProperty]
        public string strNewPass { get; set; }
        [BindProperty]
        public string strNewPassSha { get; set; }
        #endregion

        #region " Page GET/POST 请求处理程序 "
        public void OnGet()
        {
            //密码有效期检查
            Global.CheckPassValidity(Base.Common.ConvertStrToInt32(Base.Common.getUserId(this.HttpContext), 0));

            string connectionString = ExpressOA.Base.Common.InitConnectString();
            //获取密码强度配置
            string sqlString = "select lock_rule_keyno, lock_rule_value,lock_rule_flag from account_lockrule where lock_rule_menucode = 'CHPWD'";
            NpgsqlConnection connection = new NpgsqlConnection(connectionString);

            try
            {
                connection.Open();
                NpgsqlCommand sqlCommand = new NpgsqlCommand(sqlString, connection);
                NpgsqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
                while (sqlDataReader.Read())
                {
                    // Rows are matched by lock_rule_keyno. Flag rules are on only when
                    // lock_rule_flag is "Y", numeric rules take lock_rule_value with 0 as the
                    // fallback, and unknown keys are ignored. If a key appears twice, the last row
                    // read wins.
                    switch (sqlDataReader["lock_rule_keyno"].ToString())
                    {
                        case "SEC_PWD_COMPLEXITY":
                            secPassComplexity = (sqlDataReader["lock_rule_flag"].ToString() == "Y");
                            break;
                        case "SEC_PWD_MIN":
                            secPassMin = ExpressOA.Base.Common.ConvertStrToInt(sqlDataReader["lock_rule_value"].ToString(),0);
                            break;
                        case "SEC_PWD_MAX":
                            secPassMax = ExpressOA.Base.Common.ConvertStrToInt(sqlDataReader["lock_rule_value"].ToString(), 0);
                            break;
                        case "SEC_PWD_MUST_CHAR":
                            secPassMustChar = (sqlDataReader["lock_rule_flag"].ToString() == "Y");
                            break;
                        case "SEC_PWD_MUST_NUM":
                            secPassMustNum = (sqlDataReader["lock_rule_flag"].ToString() == "Y");
                            break;
                        case "SEC_PWD_MUST_SPECIAL":
                            secPassMustSpecial = (sqlDataReader["lock_rule_flag"].ToString() == "Y");
                            break;
                    }
                }

                // With complexity on, the text starts with the length range and adds one <br/>
                // line per required character class. With min 8, max 16 and digits required, that
                // is the length line plus the digit line. With complexity off, only the length
                // range is shown.
                if (secPassComplexity)
                {
                    // strPassRule starts out null, and += treats null as empty, so the first piece
                    // becomes the whole text.
                    strPassRule += _stringLocalizer["密码长度为{0}~{1}位", secPassMin, secPassMax];

                    if (secPassMustChar)
                    {
                        strPassRule += _stringLocalizer["<br/>密码必须包含至少1个大写和1个小写字母"];
                    }

                    if (secPassMustNum)
                    {
                        strPassRule += _stringLocalizer["<br/>密码必须包含至少1个数字"];
                    }

                    if (secPassMustSpecial)
                    {
                        strPassRule += _stringLocalizer["<br/>密码必须包含至少1个特殊字符"];
                    }
                }
                else
                {
                    strPassRule = _stringLocalizer["密码长度为{0}~{1}位", secPassMin, secPassMax];
                }


                sqlDataReader.Close();
                sqlDataReader.Dispose();
                connection.Close();
            }
            catch(Exception ex)
            {
                connection.Close();
                connection.Dispose();
                throw ex;
            }
        }

        public void OnPost()
        {
            strSql = string.Empty;
            strWhere = string.Empty;

            strPassMd5 = string.Empty;
            strPassSha1 = string.Empty;
            strPassSha256 = string.Empty;

            //密码强度配置，与 GET 相同
            OnGet();

            string rawPostData = string.Empty;
            // requestParam fills strMessage, and the password change happens only when it comes
            // back as "200".
            Base.Common.requestParam(HttpContext, ref strSql, ref strWhere, ref rawPostData, ref strMessage);

            if (strMessage == "200")
            {
                strMenu = _stringLocalizer["个人设置"];
                strPrompt = _stringLocalizer["修改密码"];

                // Any other action returns without changing anything.
                if (Base.Common.getHtmlParam(HttpContext, "action") == "change_pass")
                {
                    string connectionString = ExpressOA.Base.Common.InitConnectString();
                    string sqlString;

                    using NpgsqlConnection connection = new NpgsqlConnection(connectionString);

                    // The early returns below need no cleanup of their own, because the using
                    // declaration disposes the connection when this block exits.
                    try
                    {
                        //校验参数
                        //密码复杂度
                        if (secPassComplexity)
                        {
                            // All strength checks run only when complexity is on; with it off, the
                            // new password goes straight on to hashing. The checks run in order,
                            // and the first one that fails shows its alert and returns. The length
                            // bounds are inclusive, so with min 8 and max 16, lengths 8 to 16
                            // pass.
                            if (strNewPass.Length < secPassMin || strNewPass.Length > secPassMax)
                            {
                                Base.Common.Alert(HttpContext, _stringLocalizer["密码长度为{0}~{1}位", secPassMin, secPassMax]);
                                return;
                            }

                            if (secPassMustChar)
                            {
                                // Uses Char.IsUpper and Char.IsLower, so cased letters from any
                                // script count, and characters without case count toward neither.
                                int ucase = 0;
                                int lcase = 0;
                                foreach (char c in strNewPass)
                                {
                                    if (Char.IsUpper(c))
                                    {
                                        ucase++;
                                    }

                                    if (Char.IsLower(c))
                                    {
                                        lcase++;
                                    }
                                }

                                if (ucase == 0 || lcase == 0)
                                {
                                    Base.Common.Alert(HttpContext, _stringLocalizer["密码必须包含至少1个大写和1个小写字母"]);
                                    return;
                                }
                            }

                            if (secPassMustNum)
                            {
                                // char.IsDigit accepts any Unicode decimal digit, not only 0 to 9.
                                bool hasDigit = false;
                                foreach (char c in strNewPass)
                                {
                                    if (char.IsDigit(c))
                                    {
                                        hasDigit = true;
                                        break;
                                    }
                                }

                                if (!hasDigit)
                                {
                                    Base.Common.Alert(HttpContext, _stringLocalizer["密码必须包含至少1个数字"]);
                                    return;
                                }
                            }

                            if (secPassMustSpecial)
                            {
                                bool hasSpecial = false;
                                // Only these 17 characters count as special: "Abcdef12" fails this
                                // check, while "Abcdef1!" passes.
                                string specialChars = "!@#$%^&*()-_+=<>?";
                                foreach (char c in strNewPass)
                                {
                                    if (specialChars.IndexOf(c) != -1)
                                    {
                                        hasSpecial = true;
                                        break;
                                    }
                                }

                                if (!hasSpecial)
                                {
                                    Base.Common.Alert(HttpContext, _stringLocalizer["密码必须包含至少1个特殊字符"]);
                                    return;
                                }
                            }
                        }

                        //生成密码hash
                        strPassMd5 = Utilities.Crypto.Hash(Encoding.UTF8.GetBytes(strNewPass));

                        // The connection is opened only after validation, so a rejected new
                        // password never reaches the database.
                        connection.Open();
                        sqlString = "select pass as old_pass, sha as old_sha from asset_user where id=@id";
                        NpgsqlCommand sqlCommand = new NpgsqlCommand(sqlString, connection)
                        {
                            Parameters = {
                                new NpgsqlParameter("@id", DbType.Int64)
                                {
                                    Value = Base.Common.ConvertStrToInt(Base.Common.getUserId(this.HttpContext),0)
                                }
                            }
                        };
                        NpgsqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
                        string strOldPassMd5 = "";
                        string strOldPassSha = "";
                        // With no row for the user, both stored values stay empty, so verification
                        // falls through to the pass-hash branch.
                        if (sqlDataReader.Read())
                        {
                            //获取原密码
                            strOldPassMd5 = sqlDataReader["old_pass"].ToString();
                            strOldPassSha = sqlDataReader["old_sha"].ToString();
                        }

                        //校验原密码
                        // 有sha码，用sha码校验
                        if (!String.IsNullOrEmpty(strOldPassSha))
                        {
                            // A stored SHA value takes precedence, and the old password is then
                            // checked only against sha1.Hash of the typed text. Without one, the
                            // hash of its UTF-8 bytes is compared with pass instead. In both cases
                            // a null input is hashed as an empty string.
                            if (strOldPassSha != ExpressOA.Code.sha1.Hash(strOldPass ?? ""))
                            {
                                Base.Common.Alert(HttpContext, _stringLocalizer["原密码错误"]);
                                return;
                            }
                        }
                        else if (strOldPassMd5 != Utilities.Crypto.Hash(Encoding.UTF8.GetBytes(strOldPass ?? "")))
                        {
                            Base.Common.Alert(HttpContext, _stringLocalizer["原密码错误"]);
                            return;
                        }
                        sqlDataReader.Close();
                        sqlDataReader.Dispose();

                        //更新新密码
                        sqlString = "update asset_user set pass=@pass,oldpass=@oldpass,sha=@sha,passdt=@passdt,modify_user_id=@modify_user_id,modify_date=@modify_date where id=@id";
                        // pass and sha both get hashes of the new password, so either verification
                        // branch works on the next change. oldpass keeps the pass hash read above,
                        // and passdt and modify_date take the current local time.
                        sqlCommand = new NpgsqlCommand(sqlString, connection)
                        {
                            Parameters = {
                                new NpgsqlParameter("@pass", DbType.String)
                                {
                                    Value = Utilities.Crypto.Hash(Encoding.UTF8.GetBytes(strNewPass))
                                },
                                new NpgsqlParameter("@oldpass", DbType.String)
                                {
                                    Value = strOldPassMd5
                                },
                                new NpgsqlParameter("@sha", DbType.String)
                                {
                                    Value = ExpressOA.Code.sha1.Hash(strNewPass)
                                },
                                new NpgsqlParameter("@passdt", DbType.DateTime2)
                                {
                                    Value = DateTime.Now
                                },
                                new NpgsqlParameter("@modify_user_id", DbType.Int64)
                                {
                                    Value = Base.Common.ConvertStrToInt(Base.Common.getUserId(this.HttpContext),0)
                                },
                                new NpgsqlParameter("@modify_date", DbType.DateTime2)
                                {
                                    Value = DateTime.Now
                                },
                                new NpgsqlParameter("@id", DbType.Int64)
                                {
                                    Value = Base.Common.ConvertStrToInt(Base.Common.getUserId(this.HttpContext),0)
                                }
                            }
                        };

                        // ExecuteReader runs the update, and the reader is closed at once because
                        // the statement returns no rows.
                        sqlDataReader = sqlCommand.ExecuteReader();
                        sqlDataReader.Close();
                        sqlDataReader.Dispose();

                        connection.Close();
                        // The success alert is sent with "parent" as its target, and only after
                        // the update has run and the connection is closed.
                        Base.Common.jsAlertClientCallBack(HttpContext, _stringLocalizer["您的密码已经修改成功"], "parent");

                    }
                    catch (Exception ex)
                    {
                        connection.Close();
                        connection.Dispose();
                        throw ex;
                    }
                }
                else
                {
                    return;
                }
            }
        }
        #endregion
    }
}
