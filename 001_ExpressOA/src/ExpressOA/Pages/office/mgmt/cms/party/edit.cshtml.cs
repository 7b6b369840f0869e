/*
 * Edits an existing CMS post and its attachments. OnGet loads the post by id, checks that the user
 * can read at least one post subtype, and fills the bound fields and an attachment list taken from
 * the rich-text body or the stored lists. OnPost repeats the read check, loads upload limits,
 * cleans the submitted text and writes an UPDATE, swapping in new attachments when files were
 * staged under strTempGuid. Two JSON handlers act on one stored object each: one deletes an
 * attachment, the other sets a home picture.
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

namespace ZalvaDex.Pages.office.mgmt.cms.party
{
  /// <summary>
  /// Anti-forgery validation covers the POST handlers, including OnPostDeleteFile; Razor Pages does
  /// not check tokens on GET handlers.
  /// </summary>
  [Authorize()]
  [ValidateAntiForgeryToken]
  public class editModel : PageModel
  {
    private readonly IStringLocalizer<editModel> _stringLocalizer;

    public editModel(IStringLocalizer<editModel> stringLocalizer)
    {
      _stringLocalizer = stringLocalizer;
    }

    /// <summary>
    /// Both id and pager bind from the query string as well as the form, so GET and POST read the
    /// same post number.
    /// </summary>
    [BindProperty(Name = "id", SupportsGet = true)]
    public long intPostId { get; set; }
    [BindProperty(Name = "pager", SupportsGet = true)]
    public long intPage { get; set; }
    /// <summary>
    /// ToId and ToUser hold the reader target written to to_id and to_user on save; they are
    /// trimmed, and null becomes empty, before use.
    /// </summary>
    [BindProperty]
    public string ToId { get; set; }
    [BindProperty]
    public string ToName { get; set; }
    [BindProperty]
    public string ToUser { get; set; }
    [BindProperty]
    public string ToUserName { get; set; }
    [BindProperty]
    public string strPostTitle { get; set; }
    [BindProperty]
    public string strPostContent { get; set; }
    [BindProperty]
    public string strPostContentRichtext { get; set; }
    /// <summary>
    /// Both flags default to true so a fresh model shows the post as published with comments
    /// allowed until OnGet loads stored values.
    /// </summary>
    [BindProperty]
    public bool isPublished { get; set; } = true;
    [BindProperty]
    public bool isAllowComment { get; set; } = true;
    /// <summary>
    /// Names the temp upload folder; OnGet creates one only when none was posted back, and the
    /// wysiwyg path can replace it.
    /// </summary>
    [BindProperty]
    public string strTempGuid { get; set; }

    private long intReadableTypeCount;
    private long intPageNo;
    private string strAllowOrgIds;
    private string strAllowUsers;
    private string strForbiddenOrgIds;
    private string strForbiddenUsers;
    private string strManageUsers;
    private string strSafeTypeId;
    private string strPublicAttach;
    private bool isRdlvBelowAdmin = false;
    private bool isError = false;
    private string strTempDir;
    public string strAttach;
    /// <summary>
    /// Holds the upload size limit; OnPost replaces the default 5 with the configured value.
    /// </summary>
    public long intMaxFileSize = 5;
    public string strAttachMaxSize;
    /// <summary>
    /// Set true at the start of OnPost so the view can tell a submitted request from a plain load.
    /// </summary>
    public bool isPost = false;
    public string strMessage;
    public string strStorageError;

    public void OnGet()
    {
      long id;
      dbconn conn;
      DataTable dtbPostUnit, dtbPostSubtype;

      id = intPostId;
      intPageNo = intPage;
      // Zero or negative ids stop here with a message, before any database work.
      if (id <= 0)
      {
        strMessage = _stringLocalizer["please-specify-attribute", "ID"];
        return;
      }
      conn = new dbconn(ZalvaDex.GVariable.strOaDbConnection);

      // This first query only proves the row exists; the fields are read again by the later query.
      strSql = "SELECT creator, display_name FROM cms_post WHERE id='" + id + "'";
      dtbPostUnit = conn.GetDataTable(strSql);
      if (dtbPostUnit.Rows.Count <= 0)
      {
        strMessage = _stringLocalizer["not-have-page-post"];
        return;
      }

      // The user needs read access to at least one post subtype, admin status widening the check,
      // or the page shows a no-permission message.
      intReadableTypeCount = conn.CheckReadCmsSubtypeCount(emCmsType.post, ExpressOA.Base.UserInfo.Current.strDeptId, ExpressOA.Base.UserInfo.Current.strUserID,
                      Jdge.IsAdmin() ? true : false);
      if (intReadableTypeCount < 1)
      {
        strMessage = _stringLocalizer["current-mgmt-no-auth-page"];
        return;
      }

      if (string.IsNullOrEmpty(strTempGuid))
        strTempGuid = GetGuid;

      // Cookie names carry a "_mobile" suffix in the mobile build; other logic is the same in both
      // branches.
      if (!ZalvaDex.GVariable.blnMobileVersion)
      {
        // Reader defaults come from cookies unless the current user gid equals the default founder
        // value.
        if (Request.Cookies["CurrentUserGid"] != ZalvaDex.Utils.GlobalVariable.DefaultFounder)
        {
          ToId = Request.Cookies["CurrentOrgId"];
          ToUser = Request.Cookies["CurrentUserGid"];
          // When recipient users are enabled, the user part is cleared so only the organization
          // default stays.
          if (Jdge.IsEnableRecUser())
          {
            ToUser = "";
          }
        }
      }
      else
      {
        if (Request.Cookies["CurrentUserGid"] != ZalvaDex.Utils.GlobalVariable.DefaultFounder)
        {
          ToId = Request.Cookies["CurrentOrgId" + "_mobile"];
          ToUser = Request.Cookies["CurrentUserGid" + "_mobile"];
          if (Jdge.IsEnableRecUser())
          {
            ToUser = "";
          }
        }
      }

      // Rows[0] is read without a count check, relying on the existence test above for the same
      // id.
      strSql = "SELECT display_name, to_user, title, content, is_published, is_allow_comment, public_attach, private_attach FROM cms_post WHERE id='" + id + "'";
      dtbPostSubtype = conn.GetDataTable(strSql);

      // These assignments overwrite the cookie defaults: ToId takes display_name and ToUser takes
      // to_user.
      ToId = dtbPostSubtype.Rows[0]["display_name"].ToString();
      ToUser = dtbPostSubtype.Rows[0]["to_user"].ToString();
      strPostTitle = dtbPostSubtype.Rows[0]["title"].ToString();
      strPostContent = dtbPostSubtype.Rows[0]["content"].ToString();
      // A flag counts as set only when its stored text is exactly "1"; any other value, including
      // empty, gives false.
      isPublished = (dtbPostSubtype.Rows[0]["is_published"].ToString() == "1");
      isAllowComment = (dtbPostSubtype.Rows[0]["is_allow_comment"].ToString() == "1");
      strPostContentRichtext = strPostContent;

      // When a reader user is stored, their name, department and position title are looked up by
      // gid for the message.
      if (ToUser != "")
      {
        strSql = @"SELECT B.name AS user_name, C.name AS dept_name, A.name, A.post_name FROM sys_user A 
					LEFT JOIN sys_user_position B ON A.default_position_gid=B.gid LEFT JOIN sys_dir C ON B.dir_gid=C.gid WHERE A.gid='" + ToSafeSQL(ToUser) + "'";
        var dtbUserInfo = conn.GetDataTable(strSql);
        if (dtbUserInfo.Rows.Count > 0)
          strMessage = _stringLocalizer["designated-reader", dtbUserInfo.Rows[0]["dept_name"].ToString(), dtbUserInfo.Rows[0]["name"].ToString(), dtbUserInfo.Rows[0]["post_name"]];
      }

      var strFilePath = GlobalUtils.strGetUploadPathByFunc("post", id);

      // With the wysiwyg menu enabled, attachments come from files referenced in the rich text;
      // otherwise from the stored attachment columns.
      if (menu.Have(emCmsType.post, "wysiwyg", "party"))
      {
        string strRichtext = strPostContentRichtext;
        // FetchHtmlFileList may rewrite the rich text through ref and returns a '|'-joined string;
        // part 0 becomes the attachment list and part 1 the temp guid, so a '|' must be present.
        string[] strHtmlFiles = FetchHtmlFileList(ref strRichtext, strFilePath).Split('|');
        strPostContentRichtext = strRichtext;
        strAttach = strHtmlFiles[0];
        strTempGuid = strHtmlFiles[1];
        // A non-empty attachment list makes the rich text start with an opening table and tbody.
        if (strAttach != "")
          strPostContentRichtext = "<table><tbody>" + strPostContentRichtext;
      }
      else
      {
        // A stored public_attach list wins; only when it is empty are storage files and
        // private_attach combined.
        if (dtbPostSubtype.Rows[0]["public_attach"].ToString() != "")
        {
          strAttach = conn.FormatFileList(dtbPostSubtype.Rows[0]["public_attach"].ToString(), 2);
        }
        else
        {
          strAttach = FetchStorageFileList("", "cms", "post", id, true);
          // Split always yields at least one element, so this keeps the text before the first '|';
          // for "x|y" it keeps "x".
          strAttach = strAttach.Split('|').Length > 0 ? strAttach.Split('|')[0] : "";
          // The comma is added only when storage files exist, so "x" plus private "p" gives "x,p",
          // while no storage files gives "p".
          if (!string.IsNullOrWhiteSpace(strAttach)) strAttach += ',';
          strAttach += conn.FormatFileList(dtbPostSubtype.Rows[0]["private_attach"].ToString(), 2);
        }
      }
      return;
    }

    public void OnPost()
    {
      long intPostId;

      isPost = true;
      intPostId = this.intPostId;
      // Only negative ids return; zero passes on to the queries.
      if (intPostId < 0)
      {
        return;
      }
      intPageNo = intPage;

      dbconn conn = new dbconn(ZalvaDex.GVariable.strOaDbConnection);
      intReadableTypeCount = conn.CheckReadCmsSubtypeCount(emCmsType.post, ExpressOA.Base.UserInfo.Current.strDeptId, ExpressOA.Base.UserInfo.Current.strUserID,
                      Jdge.IsAdmin() ? true : false);
      if (intReadableTypeCount < 1)
      {
        strMessage = _stringLocalizer["current-mgmt-no-auth-page"];
        return;
      }
      string[] strFileExt;

      // A null extension list or a negative size limit means uploads are not configured, and the
      // save stops with a message.
      strFileExt = GlobalUtils.InitUploadFileExt();
      if (strFileExt == null)
      {
        strMessage = _stringLocalizer["please-upload-setting-file-ext"];
        return;
      }

      intMaxFileSize = GlobalUtils.InitUploadFileMaxSize();
      if (intMaxFileSize < 0)
      {
        strMessage = _stringLocalizer["please-upload-setting-file-max-size"];
        return;
      }

      strAttachMaxSize = intMaxFileSize.ToString();

      //GET EDIT CONTENT FROM DATABASE
      strSql = "SELECT title, content, public_attach, is_allow_comment, private_attach FROM cms_post WHERE id='" + intPostId + "'";
      // The current attachment columns are read before the update so the old files can be deleted
      // if new ones replace them.
      DataTable dtbPostSubtype = conn.GetDataTable(strSql);

      // isPost was set true above, so this block always runs once the earlier checks pass.
      if (isPost)
      {
        ToId = (ToId ?? "").Trim();
        ToUser = (ToUser ?? "").Trim();

        // The title has script tags replaced and the content has dangerous HTML removed before
        // either is written.
        if (!string.IsNullOrWhiteSpace(strPostTitle))
        {
          strPostTitle = GlobalUtils.ReplaceHtmlScriptTag(strPostTitle);
        }
        if (!string.IsNullOrWhiteSpace(strPostContent))
        {
          strPostContent = RemoveDangerousHtml(strPostContent);
        }

        // The base UPDATE leaves both attachment columns as they are; it is rebuilt below when new
        // files are uploaded.
        strSql = "UPDATE cms_post SET to_id='" + ToSafeSQL(ToId) + "', to_user='" + ToSafeSQL(ToUser) 
               + "', title='" + ToSafeSQL(strPostTitle) + "', content='" + ToSafeSQL(strPostContent)
               + "', published=" + ToBoolInt(isPublished) + ", publish_date=" + strCurrDateSql + ", allow_comment=" 
               + ToBoolInt(isAllowComment) + " WHERE id='" + intPostId + "'";

        //UPLOAD FILE STARTS
        //GET THE INPUT FILE FROM FORM
        string[] strTempDirInfo = GlobalUtils.strGetTempDir(strTempGuid);

        // An empty first element means no staged folder exists, and the base UPDATE runs
        // unchanged; element 1 holds the folder path.
        if (strTempDirInfo[0] != "")
        {
          strTempDir = strTempDirInfo[1];
          //***************************************************************
          //*UPLOAD FILES STARTS
          //*
          //*      IMPORTANT: UploadFile return a string must be "",
          //*           otherwise is upload error
          //***************************************************************

          string strStorageError = GlobalUtils.UploadFile(strTempDir, intPostId.ToString(), intMaxFileSize, strFileExt, out string strFile);
          // Any non-empty result from UploadFile is an error, and the handler returns before any
          // UPDATE, so text edits are not saved either.
          if (strStorageError != "")
          {
            this.strStorageError = strStorageError;
            return;
          }

          // A staged folder that yields no uploaded files is also an error and saves nothing.
          if (strFile.Length > 0)
          {
            // Old public and private files are deleted and the temp folder plus its template copy
            // removed before the new list is stored.
            GlobalUtils.DelPublicPrivateAttachFile(intPostId, "cms", "post", dtbPostSubtype.Rows[0]["public_attach"].ToString()
                            , dtbPostSubtype.Rows[0]["private_attach"].ToString());
            helper.DelDir(strTempDir);
            DeleteDir("templates/cms/post/" + strTempGuid);
            strPublicAttach = ToSafeSQL(strFile);
            // This UPDATE stores the new files as public_attach and clears private_attach.
            strSql = "UPDATE cms_post SET to_id='" + ToSafeSQL(ToId) + "', to_user='" + ToSafeSQL(ToUser) 
                    + "', title='" + ToSafeSQL(strPostTitle) + "', content='" + ToSafeSQL(strPostContent) 
                    + "', public_attach='" + strPublicAttach + "', private_attach='', published=" 
                    + ToBoolInt(isPublished) + ", publish_date=" + strCurrDateSql + ", allow_comment=" + ToBoolInt(isAllowComment) 
                    + " WHERE id='" + intPostId + "'";
          }
          else
          {
            // Reached when the folder exists but strFile is empty.
            this.strStorageError = _stringLocalizer["no-files-uploaded"];
            return;
          }
        }
        //UPLOAD FILE ENDS
        conn.ExecuteNonQuery(strSql);
        txtLogContent = ToLogJson(new {
          表名 = "cms_post",
          功能 = "修改",
          ID = intPostId,
          文章标题 = ToSafeSQL(strPostTitle)
        });
        // The log keeps both the JSON summary and the exact SQL that ran.
        conn.SaveAuditLog(txtLogContent, strSql);

        strMessage = _stringLocalizer["operation-successful"];
        isPost = true;
      }

      return;
    }

    /// <summary>
    /// Named handler for POST with handler=DeleteFile; type_id, file_guid and file_type come from
    /// the query string, and the result is JSON with "ok" or an error message.
    /// </summary>
    public ActionResult OnPostDeleteFile()
    {
      var intPostId = this.intPostId;
      string strTypeId, strFileGuid, strFileType;

      strTypeId = Request.Query["type_id"];
      strFileGuid = Request.Query["file_guid"];
      strFileType = Request.Query["file_type"];
      string key = "upload/cms/party/" + intPostId + "/files/" + strFileGuid;
      // The object must exist in OSS under upload/cms/party/{id}/files/{guid} before any other
      // input is checked; otherwise the reply is "not-find-target-object".
      int objectExists = GAliyunOSS.Instance.ExistObject(key) ? 1 : 0;
      if (objectExists == 1)
      {
        string strFilePath = "upload/cms/party/" + intPostId + "/files/";

        if (string.IsNullOrWhiteSpace(strTypeId))
          return new JsonResult(new { error = new { message = _stringLocalizer["not-correct-attribute", "type_id"] } });
        // type_id must be exactly 36 characters long, and the post id must be positive.
        if (strTypeId.Length != 36)
          return new JsonResult(new { error = new { message = _stringLocalizer["not-correct-attribute", "type_id"] } });
        if (intPostId <= 0)
          return new JsonResult(new { error = new { message = _stringLocalizer["not-correct-attribute", "ID"] } });
        if (strFileGuid == "")
          return new JsonResult(new { error = new { message = _stringLocalizer["not-correct-attribute", "ID"] } });

        dbconn conn = new dbconn(ZalvaDex.GVariable.strOaDbConnection);
        if (conn.CheckReadCmsSubtypeCount(emCmsType.post, ExpressOA.Base.UserInfo.Current.strDeptId, ExpressOA.Base.UserInfo.Current.strUserID, Jdge.IsAdmin() ? true : false) < 1)
          return new JsonResult(new { error = new { message = _stringLocalizer["current-mgmt-no-auth-page"] } });
        strSql = "SELECT type_id FROM cms_post WHERE id=" + intPostId;
        string strPostTypeId = conn.GetFieldValue(strSql);
        // "$EOF" from GetFieldValue is treated as no matching post.
        if (strPostTypeId == "$EOF")
        {
          strMessage = _stringLocalizer["notice-not-find", "ID:" + intPostId];
          return new JsonResult(new { error = new { message = strMessage } });
        }
        // The file is touched only when the post's stored type_id equals the one supplied.
        if (strPostTypeId != strTypeId)
        {
          strMessage = _stringLocalizer["notice-not-find", "type_id:" + strPostTypeId];
          return new JsonResult(new { error = new { message = strMessage } });
        }

        switch (strFileType)
        {
          case "public-attach":
            // The third RemoveFile argument is 1 for public attachments and 0 for private ones.
            GlobalUtils.RemoveFile(strFilePath, strFileGuid, 1);
            // REPLACE removes every occurrence of the guid text from the column but leaves
            // separators; removing g1 from "g1,g2" leaves ",g2".
            strSql = "UPDATE cms_post SET public_attach=REPLACE(public_attach, '" + ToSafeSQL(strFileGuid) + "', '') WHERE id=" + intPostId;
            conn.ExecuteNonQuery(strSql);
            break;
          case "private-attach":
            GlobalUtils.RemoveFile(strFilePath, strFileGuid, 0);
            strSql = "UPDATE cms_post SET private_attach=REPLACE(private_attach, '" + ToSafeSQL(strFileGuid) + "', '') WHERE id=" + intPostId;
            conn.ExecuteNonQuery(strSql);
            break;
          default:
            // Any other file_type returns an error, with the bad value appended directly to
            // "file_type".
            return new JsonResult(new { error = new { message = _stringLocalizer["not-correct-attribute", "file_type" + strFileType] } });
        }
      }
      else
      {
        return new JsonResult(new { error = new { message = "not-find-target-object" } });
      }
      return new JsonResult(new { message = "ok" });
    }

    /// <summary>
    /// GET handler with handler=HomePicture; it runs the same existence, id and type_id checks as
    /// OnPostDeleteFile before acting.
    /// </summary>
    public ActionResult OnGetHomePicture()
    {
      var intPostId = this.intPostId;
      string strTypeId, strFileGuid, strFileType;

      strTypeId = Request.Query["type_id"];
      strFileGuid = Request.Query["file_guid"];
      // The file type is fixed, so the switch below always takes the public-attach case.
      strFileType = "public-attach";
      string key = "upload/cms/party/" + intPostId + "/files/" + strFileGuid;
      int objectExists = GAliyunOSS.Instance.ExistObject(key) ? 1 : 0;
      if (objectExists == 1)
      {
        string strFilePath = "upload/cms/party/" + intPostId + "/files/";

        if (string.IsNullOrWhiteSpace(strTypeId))
          return new JsonResult(new { error = new { message = _stringLocalizer["not-correct-attribute", "type_id"] } });
        if (strTypeId.Length != 36)
          return new JsonResult(new { error = new { message = _stringLocalizer["not-correct-attribute", "type_id"] } });
        if (intPostId <= 0)
          return new JsonResult(new { error = new { message = _stringLocalizer["not-correct-attribute", "ID"] } });
        if (strFileGuid == "")
          return new JsonResult(new { error = new { message = _stringLocalizer["not-correct-attribute", "ID"] } });

        dbconn conn = new dbconn(ZalvaDex.GVariable.strOaDbConnection);
        strSql = "SELECT type_id FROM cms_post WHERE id=" + intPostId;
        string strPostTypeId = conn.GetFieldValue(strSql);
        if (strPostTypeId == "$EOF")
        {
          strMessage = _stringLocalizer["notice-not-find", "ID:" + intPostId];
          return new JsonResult(new { error = new { message = strMessage } });
        }
        if (strPostTypeId != strTypeId)
        {
          strMessage = _stringLocalizer["notice-not-find", "type_id:" + strPostTypeId];
          return new JsonResult(new { error = new { message = strMessage } });
        }

        switch (strFileType)
        {
          case "public-attach":
            GlobalUtils.SetHomePicture(strFilePath, strFileGuid);
            // After SetHomePicture, the guid is also removed from public_attach, so the file no
            // longer shows in the attachment list.
            strSql = "UPDATE cms_post SET public_attach=REPLACE(public_attach, '" + ToSafeSQL(strFileGuid) + "', '') WHERE id=" + intPostId;
            conn.ExecuteNonQuery(strSql);
            break;
          default:
            return new JsonResult(new { error = new { message = _stringLocalizer["not-correct-attribute", "file_type" + strFileType] } });
        }
      }
      else
      {
        return new JsonResult(new { error = new { message = "not-find-target-object" } });
      }
      return new JsonResult(new { message = "ok" });
    }
  }
}
