/*
 * Creates a CMS post in one chosen type. OnGet validates type_id, loads the type's permission
 * lists, checks app and user rights and upload settings; OnPost sets isPost and calls OnGet, so a
 * save runs every check again before inserting. The insert takes its id from a database sequence
 * and stores any staged upload files, or files moved from the temp guid folder, as public
 * attachments, then writes an audit log entry.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System;
using System.Data;
using ZalvaDex.Common;
using ZalvaDex.Utils;
using static ZalvaDex.Common.Common;

namespace ZalvaDex.Pages.office.mgmt.cms.post
{
  [Authorize()]
  [ValidateAntiForgeryToken]
  public class newModel : PageModel
  {
    private readonly IStringLocalizer<newModel> _stringLocalizer;

    public newModel(IStringLocalizer<newModel> stringLocalizer)
    {
      _stringLocalizer = stringLocalizer;
    }

    /// <summary>
    /// type_id binds from the query on GET and from the form on POST, and must be 36 characters
    /// after ToSafeSQL.
    /// </summary>
    [BindProperty(Name = "type_id", SupportsGet = true)]
    public string strTypeId { get; set; }
    [BindProperty]
    public string ToId { get; set; }
    [BindProperty]
    public string ToUser { get; set; }
    [BindProperty]
    public string strPostTitle { get; set; }
    [BindProperty]
    public string strPostContent { get; set; }
    [BindProperty]
    public bool isPublished { get; set; } = true;
    [BindProperty]
    public bool isAllowComment { get; set; } = true;
    [BindProperty]
    public string strTempGuid { get; set; }
    public string strTypeName { get; set; }
    /// <summary>
    /// These hold the type's allow, forbid and manager lists, read from cms_type and passed to
    /// CurUserHasAuth.
    /// </summary>
    private string strAllowOrgIds;
    private string strAllowUsers;
    private string strForbiddenOrgIds;
    private string strForbiddenUsers;
    private string strManageUsers;
    private bool isRdlvBelowAdmin = false;
    private bool isError = false;
    private string strSafeTypeId;
    public long intMaxFileSize = 5;
    public string strAttachMaxSize;
    private string strTempDir;
    public bool isPost = false;
    public string strMessage;
    public string strStorageError;


    public void OnGet()
    {
      string[] strFileExt;
      var dtbSubtype = new DataTable();

      strSafeTypeId = ToSafeSQL(strTypeId);
      if (string.IsNullOrWhiteSpace(strSafeTypeId))
      {
        isError = true;
        strMessage = _stringLocalizer["please-specify-attribute", _stringLocalizer["including"] + _stringLocalizer["page-classification"] + _stringLocalizer["attribute"]];
        return;
      }
      else if (strSafeTypeId.Length != 36)
      {
        isError = true;
        strMessage = _stringLocalizer["please-specify-correct-attribute", _stringLocalizer["including"] + _stringLocalizer["page-classification"] + _stringLocalizer["attribute"]];
        return;
      }

      // Reader defaults come from cookies whose names sit in strCurrentOrgId and
      // strCurrentUserGId, with "_mobile" appended in the mobile build.
      if (!ZalvaDex.GVariable.blnMobileVersion)
      {
        ToId = HttpContext.Request.Cookies[strCurrentOrgId];
        ToUser = HttpContext.Request.Cookies[strCurrentUserGId];
      }
      else
      {
        ToId = HttpContext.Request.Cookies[strCurrentOrgId + "_mobile"];
        ToUser = HttpContext.Request.Cookies[strCurrentUserGId + "_mobile"];
      }

      dbconn conn = new dbconn(ZalvaDex.GVariable.strOaDbConnection);
      // The type must exist and belong to the post function; otherwise the page reports a missing
      // classification.
      strSql = @"SELECT c.*, d.display_name FROM cms_type c LEFT JOIN sys_dir d 
                    ON c.allow_groups=d.id WHERE c.id='" + strSafeTypeId + @"' AND c.func_id='" +
                (int)emCmsType.post + @"'";
      dtbSubtype = conn.GetDataTable(strSql);
      if (dtbSubtype.Rows.Count <= 0)
      {
        isError = true;
        strMessage = _stringLocalizer["not-have-page-classification"];
        return;
      }

      strTypeName = dtbSubtype.Rows[0]["name"].ToString();
      strAllowOrgIds = dtbSubtype.Rows[0]["allow_org_id"].ToString();
      strAllowUsers = dtbSubtype.Rows[0]["allow_user"].ToString();
      strForbiddenOrgIds = dtbSubtype.Rows[0]["forbidden_org_id"].ToString();
      strForbiddenUsers = dtbSubtype.Rows[0]["forbidden_user"].ToString();
      strManageUsers = dtbSubtype.Rows[0]["manage_user"].ToString();

      if (!ZalvaDex.GVariable.blnEipEnabledApp)
      {
        isError = true;
        strMessage = _stringLocalizer["system-not-auth-crud"];
        return;
      }

      // The per-user permission check runs only when blnEipSubtypeView is off; isRdlvBelowAdmin
      // stops with a message instead.
      if (!ZalvaDex.GVariable.blnEipSubtypeView)
      {
        if (isRdlvBelowAdmin)
        {
          strMessage = _stringLocalizer["user-rdlv-below-admin"];
          return;
        }
        else
        {
          if (!Jdge.CurUserHasAuth(ToId, ToUser, strAllowOrgIds, strAllowUsers, strForbiddenOrgIds, strForbiddenUsers, strManageUsers))
          {
            isError = true;
            strMessage = _stringLocalizer["current-mgmt-no-auth-page"];
            return;
          }
        }
      }

      // Upload settings are required even for a plain GET, so a missing extension list or a
      // negative size limit blocks the form.
      strFileExt = GlobalUtils.InitUploadFileExt();
      if (strFileExt == null)
      {
        isError = true;
        strMessage = _stringLocalizer["please-upload-setting-file-ext"] ;
        return;
      }

      intMaxFileSize = GlobalUtils.InitUploadFileMaxSize();
      if (intMaxFileSize < 0)
      {
        isError = true;
        strMessage = _stringLocalizer["please-upload-setting-file-max-size"];
        return;
      }

      strAttachMaxSize = intMaxFileSize.ToString();

      // On first display the content starts empty with wysiwyg enabled, or as an empty paragraph
      // without it.
      if (!isPost)
      {
        if (menu.Have(emCmsType.post, "wysiwyg"))
          this.strPostContent = "";
        else
          this.strPostContent = "<p></p>";
      }

      if (isPost)
      {
        if (!System.String.IsNullOrEmpty(strPostTitle))
        {
          strPostTitle = GlobalUtils.ReplaceHtmlScriptTag(strPostTitle);
        }

        strPostContent = RemoveDangerousHtml(strPostContent);
        string strPostGuid = string.Empty;
        // The new id is taken from the sequence before insert so uploaded files can be stored
        // under it.
        strPostGuid = conn.GetFieldValue("SELECT nextval('org_cms_post_post_id_seq')");
        // The base insert stores no attachments, display_order 9999 and read_count 0; to_id and
        // to_user come from the CurrentOrgId and CurrentUserGid cookies, not the bound ToId and
        // ToUser, and creator is the '$userGid$' token.
        strSql = @"INSERT INTO cms_post(id, gid, to_id, to_user, type_id, title, content, public_attach, private_attach,
					display_order, published, publish_date, allow_comment, create_time, creator, read_count)
					VALUES ('" + strPostGuid + "', '" + GetGuid + "', '" + ToSafeSQL(Request.Cookies["CurrentOrgId"]) + "', '" + ToSafeSQL(Request.Cookies["CurrentUserGid"])
						+ "', '" + strSafeTypeId + "', '" + ToSafeSQL(strPostTitle) + "', '" + ToSafeSQL(strPostContent) + "', '', '', 9999, " + ToBoolInt(isPublished)
						+ ", " + strCurrDateSql + ", " + ToBoolInt(isAllowComment) + ", " + strCurrTimeSql + ", '$userGid$', 0)";

        //UPLOAD FILE STARTS
        string[] strTempDirInfo = GlobalUtils.strGetTempDir(strTempGuid);

        // A non-empty first element means a staged upload folder exists at element 1.
        if (strTempDirInfo[0] != "")
        {
          strTempDir = strTempDirInfo[1];
          //***************************************************************
          //*      UPLOAD FILES STARTS
          //*      IMPORTANT: UploadFile return a string must be "", otherwise is upload error
          //***************************************************************

          string strStorageError = GlobalUtils.UploadFile(strTempDir, strPostGuid, intMaxFileSize, strFileExt, out string strUploadedFiles);
          // An upload error returns before the insert, so no row is created.
          if (strStorageError != "")
          {
            this.strStorageError = strStorageError;
            return;
          }

          // Successful uploads become public_attach, and the temp folder and its template copy are
          // deleted first.
          if (strUploadedFiles.Length > 0)
          {
            string strPublicAttach = ToSafeSQL(strUploadedFiles);
            helper.DelDir(strTempDir);
            DeleteDir("templates/cms/post/" + strTempGuid + "");
            strSql = @"INSERT INTO cms_post(id, gid, to_id, to_user, type_id, title, content, public_attach, private_attach,
						display_order, published, publish_date, allow_comment, create_time, creator, read_count)
						VALUES ('" + strPostGuid + "', '" + GetGuid + "', '" + ToSafeSQL(Request.Cookies["CurrentOrgId"]) + "', '" + ToSafeSQL(Request.Cookies["CurrentUserGid"])
							+ "', '" + strSafeTypeId + "', '" + ToSafeSQL(strPostTitle) + "', '" + ToSafeSQL(strPostContent) + "', '" + strPublicAttach
							+ "', '', 9999, " + ToBoolInt(isPublished) + ", " + strCurrDateSql + ", " + ToBoolInt(isAllowComment)
							+ ", " + strCurrTimeSql + ", '$userGid$', 0)";
          }
          else
          {
            // A staged folder with no uploaded files is treated as an error and inserts nothing.
            this.strStorageError = _stringLocalizer["no-files-uploaded"];
            return;
          }
        }
        else
        {
          // Without a staged folder, MoveFile moves files from the temp guid location and its
          // result is stored as public_attach.
          string strPublicAttach = GlobalUtils.MoveFile(strPostGuid, "cms", "post", strTempGuid);
          strSql = @"INSERT INTO cms_post(id, gid, to_id, to_user, type_id, title, content, public_attach, private_attach,
						display_order, published, publish_date, allow_comment, create_time, creator, read_count)
						VALUES ('" + strPostGuid + "', '" + GetGuid + "', '" + ToSafeSQL(Request.Cookies["CurrentOrgId"]) + "', '" + ToSafeSQL(Request.Cookies["CurrentUserGid"])
							  + "', '" + strSafeTypeId + "', '" + ToSafeSQL(strPostTitle) + "', '" + ToSafeSQL(strPostContent) + "', '" + strPublicAttach
							  + "', '', 9999, " + ToBoolInt(isPublished) + ", " + strCurrDateSql + ", " + ToBoolInt(isAllowComment) + ", "
							  + strCurrTimeSql + ", '$userGid$', 0)";
        }

        //UPLOAD FILE ENDS
        conn.ExecuteNonQuery(strSql);
        // The audit entry records the table, action, title and new id together with the executed
        // SQL.
        txtLogContent = ToLogJson(new {
          表名 = "cms_post",
          功能 = "新增",
          标题 = ToSafeSQL(strPostTitle),
          ID = strPostGuid
        });
        conn.SaveAuditLog(txtLogContent, strSql);
        isPost = true;
        // The success message takes strBackendName as its argument.
        strMessage = _stringLocalizer["article-successfully", strBackendName];
      }
      
      return;
    }

    /// <summary>
    /// POST reuses OnGet with isPost set, so validation, permission checks and the insert all run
    /// in one pass.
    /// </summary>
    public void OnPost()
    {
      isPost = true;
      OnGet();
    }
  }
}
