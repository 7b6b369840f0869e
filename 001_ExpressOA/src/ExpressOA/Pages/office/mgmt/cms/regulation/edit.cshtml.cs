/*
 * Backs the page that creates or edits a CmsPost row and its attachments. OnGet resolves labels
 * and picks an upload key, either the session value or a fresh GUID. For a nonzero id it loads the
 * post, its department and employee names, and an HTML attachment table. OnPost either handles an
 * attachment submission, when file-submit is present, or validates title and content and then
 * inserts a row (postid 0) or updates one and clears its CmsFiles rows. OnPostDeleteFile and
 * OnGetHomePicture are separate handlers for clearing attachments and streaming a JPEG from
 * Files/Temp.
 */
using System;
using System.Data;
using System.Linq;
using System.Net.Mail;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using System.Data.Common;
using ExpressOA.Code;
using System.Web;
using System.IO;
using System.Text;
using Azure;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using System.Text.RegularExpressions;

using NewType = ExpressOA.Code.DataHelper;

namespace ExpressOA.Pages.office.mgmt.cms.regulation;

[ValidateAntiForgeryToken]
[Authorize]
public class editModel : PageModel
{

    private readonly IStringLocalizer<editModel> _stringLocalizer;

    private long intModuleCode;
    private long intItemId;
    private string strEditLabel;
    private string strCreatedLabel;
    private string strInfoLabel;
    private string strTitleLabel;
    private string strTitleLabel2;
    private string strContentLabel;
    [BindProperty]
    public string ToId { get; set; }
    [BindProperty]
    public string ToName { get; set; }
    [BindProperty]
    public string ToUser { get; set; }
    [BindProperty]
    public string ToUserName { get; set; }
    private string strClearLabel;
    private bool isSaved;
    private bool isFileSaved;
    private string strFileSubmit;

    [BindProperty(Name = "id", SupportsGet = true)]
    public long intPostId { get; set; }
    [BindProperty(Name = "pager", SupportsGet = true)]
    public long intPage { get; set; }

    [BindProperty]
    public string strPostTitle { get; set; }
    [BindProperty]
    public string strPostContent { get; set; }
    [BindProperty]
    public string strPostContentRichtext { get; set; }

    [BindProperty]
    public bool isPublished { get; set; } = true;
    [BindProperty]
    public bool isAllowComment { get; set; } = true;

    public string strAttach; //页面读写临时附件
    public long intMaxFileSize; //附件尺寸限制
    public string strAttachMaxSize; //Form中file类型是否启用属性accept="image/*" multiple="multiple"用strAttachMaxSize传值
    [BindProperty(SupportsGet = true)]
    public string strTempGuid { get; set; }

    public bool isPost;
    public string strMessage;
    public string strStorageError;

    /// <summary>
    /// The localizer is injected by the framework and is the only dependency held across handlers;
    /// every other field is filled per request.
    /// </summary>
    public editModel(IStringLocalizer<editModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    public void OnGet()
    {
        intItemId = Convert.ToInt64("7005000");
        // When the localizer returns text different from the key, the label comes from
        // DataHelper.GetBaseUiLabels with the same key. Otherwise the localizer value, which then
        // equals the key, is used. Every label below follows this pattern.
        strEditLabel = ((System.Convert.ToString(_stringLocalizer["Edit current posting"]) != System.Convert.ToString("Edit current posting")) ?
        System.Convert.ToString(DataHelper.GetBaseUiLabels(System.Convert.ToString("UI&RemoteDatabaseString"), System.Convert.ToString("Edit current posting"))) : System.Convert.ToString(_stringLocalizer["Edit current posting"]));
        strCreatedLabel = ((System.Convert.ToString(_stringLocalizer["New posting is created"]) != System.Convert.ToString("New posting is created")) ?
        System.Convert.ToString(DataHelper.GetBaseUiLabels(System.Convert.ToString("UI&RemoteDatabaseString"), System.Convert.ToString("New posting is created"))) : System.Convert.ToString(_stringLocalizer["New posting is created"]));
        strInfoLabel = ((System.Convert.ToString(_stringLocalizer["New posting in current Customer"]) != System.Convert.ToString("New posting in current Customer")) ?
        System.Convert.ToString(DataHelper.GetBaseUiLabels(System.Convert.ToString("UI&RemoteDatabaseString"), System.Convert.ToString("New posting in current Customer"))) : System.Convert.ToString(_stringLocalizer["New posting in current Customer"]));
        strTitleLabel = ((System.Convert.ToString(_stringLocalizer["Post Title "]) != System.Convert.ToString("Post Title ")) ?
        System.Convert.ToString(DataHelper.GetBaseUiLabels(System.Convert.ToString("UI&RemoteDatabaseString"), System.Convert.ToString("Post Title "))) : System.Convert.ToString(_stringLocalizer["Post Title "]));
        strTitleLabel2 = ((System.Convert.ToString(_stringLocalizer["Post Title "]) != System.Convert.ToString("Post Title ")) ?
        System.Convert.ToString(DataHelper.GetBaseUiLabels(System.Convert.ToString("UI&RemoteDatabaseString"), System.Convert.ToString("Post Title "))) : System.Convert.ToString(_stringLocalizer["Post Title "]));
        strContentLabel = ((System.Convert.ToString(_stringLocalizer["Post Content "]) != System.Convert.ToString("Post Content ")) ?
        System.Convert.ToString(DataHelper.GetBaseUiLabels(System.Convert.ToString("UI&RemoteDatabaseString"), System.Convert.ToString("Post Content "))) : System.Convert.ToString(_stringLocalizer["Post Content "]));
        // The session key is "fileTemp" followed by intItemId, so it reads "fileTemp7005000".
        this.strTempGuid = HttpContext.Session.GetString(("fileTemp") + System.Convert.ToString(intItemId));
        // A non-empty session value is reused. A null or empty one is replaced by a new GUID's 16
        // bytes as 32 lowercase hex characters, with the dashes from BitConverter.ToString
        // removed.
        this.strTempGuid = ((System.Convert.ToString(this.strTempGuid) != System.Convert.ToString("") && System.Convert.ToString(this.strTempGuid) != null) ? 
        System.Convert.ToString(this.strTempGuid) : ( BitConverter.ToString(System.Guid.NewGuid().ToByteArray()).Replace("-", "")).ToLower());
        this.strAttachMaxSize = "";
        // This table is closed at the end of OnGet; the two early returns in the edit branch leave
        // it open.
        this.strAttach = "<table width=\"100%\" cellpadding=\"5\" cellspacing=\"0\">";
        // intPostId is bound from the "id" query value, and 0 selects create mode.
        if (this.intPostId == 0)
        {
            this.strMessage = strCreatedLabel;
            this.isPost = false;
        }
        else
        {
            // In edit mode the label always comes from GetBaseUiLabels, whatever the localizer
            // returns.
            strEditLabel = System.Convert.ToString(DataHelper.GetBaseUiLabels(System.Convert.ToString("UI&RemoteDatabaseString"), System.Convert.ToString("Edit current posting")));
            this.isPost = true;
            // A post that is absent or already flagged DeleteYn=1 stops loading here with a
            // message.
            if (DataHelper.RecordsCount("SELECT PostId FROM CmsPost WHERE DeleteYn=0 AND PostId=" + System.Convert.ToString(this.intPostId) + "") == 0)
            {
                this.strMessage = "<b>您无权访问该页面。</b>";
                return;
            }
            // Left joins keep the post even when ToId matches no department or ToUser matches no
            // employee Guid; the name columns then come back as DBNull and convert to "".
            string xsq = System.Convert.ToString((((((("SELECT A.Title,A.Content,A.IsPublished,A.IsAllowComment,A.ToId,B.Name as ToName,A.ToUser,C.Name as ToUserName") + " FROM CmsPost as A left join HrDepartment as B on A.ToId=B.DepartmentId left join HrEmployee as C on A.ToUser=C.Guid") + " WHERE A.PostId=") + System.Convert.ToString(this.intPostId)) + " ORDER BY A.PostId DESC") + ""));
            DataTable dtbRetrun = DataHelper.CreateDataTable(xsq);
            if (dtbRetrun.Rows.Count > 0)
            {
                this.ToId = System.Convert.ToString(dtbRetrun.Rows[0]["ToId"]);
                this.ToName = System.Convert.ToString(dtbRetrun.Rows[0]["ToName"]);
                this.ToUser = System.Convert.ToString(dtbRetrun.Rows[0]["ToUser"]);
                this.ToUserName = System.Convert.ToString(dtbRetrun.Rows[0]["ToUserName"]);                
                this.strPostTitle = System.Convert.ToString(dtbRetrun.Rows[0]["Title"]);
                this.strPostContent = System.Convert.ToString(dtbRetrun.Rows[0]["Content"]);
                // Content is stored percent-escaped. It is unescaped once here, and the rich-text
                // copy is unescaped a second time from that result, so "%2541" gives "%41" here
                // and "A" below.
                this.strPostContent = Uri.UnescapeDataString(this.strPostContent);
                this.strPostContentRichtext = Uri.UnescapeDataString(this.strPostContent);    
                // Only a value whose string form is exactly "1" yields true; anything else, DBNull
                // included, yields false.
                this.isPublished = (System.Convert.ToString(dtbRetrun.Rows[0]["IsPublished"]) == System.Convert.ToString(1)) ? true : false;
                this.isAllowComment = (System.Convert.ToString(dtbRetrun.Rows[0]["IsAllowComment"]) == System.Convert.ToString(1)) ? true : false;
                // The upload key switches to the post id, so existing attachments are found under
                // the post. The session entry is then cleared, so the next create visit gets a
                // fresh GUID.
                this.strTempGuid = System.Convert.ToString(this.intPostId);
                this.strAttach = System.Convert.ToString(this.strAttach) + System.Convert.ToString(FileUpload.getUpfileNew(System.Convert.ToString(this.strTempGuid), System.Convert.ToString("7005")));
                HttpContext.Session.SetString(("fileTemp") + System.Convert.ToString(intItemId), "");
                this.strMessage = System.Convert.ToString(strEditLabel);
            }
            else
            {
                this.strMessage = "<b>无法找到文章。</b>";
                return;
            }
        }
        this.strAttach = System.Convert.ToString(this.strAttach) + System.Convert.ToString(" </table>");
        return;
    }
    /// <summary>
    /// Handles both attachment submissions and post saves and returns void, so the page re-renders
    /// with strMessage and isSaved set.
    /// </summary>
    public void OnPost()
    {
        intItemId = Convert.ToInt64("7005000");
        strTitleLabel = ((System.Convert.ToString(_stringLocalizer["Post Title "]) != System.Convert.ToString("Post Title ")) ?
        System.Convert.ToString(DataHelper.GetBaseUiLabels(System.Convert.ToString("UI&RemoteDatabaseString"), System.Convert.ToString("Post Title "))) : System.Convert.ToString(_stringLocalizer["Post Title "]));
        strTitleLabel2 = ((System.Convert.ToString(_stringLocalizer["Post Title "]) != System.Convert.ToString("Post Title ")) ?
        System.Convert.ToString(DataHelper.GetBaseUiLabels(System.Convert.ToString("UI&RemoteDatabaseString"), System.Convert.ToString("Post Title "))) : System.Convert.ToString(_stringLocalizer["Post Title "]));
        strContentLabel = ((System.Convert.ToString(_stringLocalizer["Post Content "]) != System.Convert.ToString("Post Content ")) ?
        System.Convert.ToString(DataHelper.GetBaseUiLabels(System.Convert.ToString("UI&RemoteDatabaseString"), System.Convert.ToString("Post Content "))) : System.Convert.ToString(_stringLocalizer["Post Content "]));
        this.strInfoLabel = ((System.Convert.ToString(_stringLocalizer["Clear content"]) != System.Convert.ToString("Clear content")) ?
        System.Convert.ToString(DataHelper.GetBaseUiLabels(System.Convert.ToString("UI&RemoteDatabaseString"), System.Convert.ToString("Clear content"))) : System.Convert.ToString(_stringLocalizer["Clear content"]));
        this.strClearLabel = ((System.Convert.ToString(_stringLocalizer["Clear the submitted content."]) != System.Convert.ToString("Clear the submitted content.")) ?
        System.Convert.ToString(DataHelper.GetBaseUiLabels(System.Convert.ToString("UI&RemoteDatabaseString"), System.Convert.ToString("Clear the submitted content."))) : System.Convert.ToString(_stringLocalizer["Clear the submitted content."]));

        this.strMessage = "";
        // A missing or non-numeric query id becomes 0; in the save branch intPostId is overwritten
        // from the postid form field.
        this.intPostId = Convert.ToInt64(!DataHelper.String_IsNumber(DataHelper.QS(this.Request, "id")) ? System.Convert.ToString(0) : DataHelper.QS(this.Request, "id"));
        this.isPost = (this.intPostId != 0) ? true : false;
        // A missing form key yields an empty value, which converts to "", so the checks below
        // compare against "".
        FormCollection form = new FormCollection(this.Request.Form.ToDictionary());

        // This batch number is passed to SaveDataFile as the integer 1.
        string strFileUploadCount = "1"; //作为item的批次号
        string strFileUploadTable = "CmsPost";

        this.isSaved = false;
        this.isFileSaved = false;
        // A non-empty file-submit field selects the attachment branch, and the title and content
        // fields are then ignored.
        if (System.Convert.ToString(form["file-submit"]) != System.Convert.ToString(""))
        {
            this.strFileSubmit = System.Convert.ToString(form["file-submit"]);
            // Attachments are keyed by the post id taken from the query, which is 0 for a post not
            // yet saved.
            this.strTempGuid = System.Convert.ToString(this.intPostId);
            if (System.Convert.ToString(this.strFileSubmit) == System.Convert.ToString("OK"))
            {
                String jsonString = System.Convert.ToString(form["file_datas"]);
                // file_datas arrives percent-escaped and is unescaped to JSON before it is passed
                // to SaveDataFile.
                jsonString = Uri.UnescapeDataString(jsonString);
                int i = FileUpload.SaveDataFile(new NewType(), jsonString,
                    System.Convert.ToString(strFileUploadTable), System.Convert.ToString(favourite.FavouriteTypeFile),
                    System.Convert.ToString(intItemId), System.Convert.ToString(this.strTempGuid),
                    System.Convert.ToString(this.User.Identity.Name), Convert.ToInt32(strFileUploadCount));
                //清空已经保存在服务器的文件列表
                FileUpload.DeleteDataFile(System.Convert.ToString(intItemId), System.Convert.ToString(this.strTempGuid), System.Convert.ToString(this.User.Identity.Name), System.Convert.ToString(DataHelper.QS(this.Request, "deleteFile")), this.Request.Cookies["Path"]);
                // Every outcome of this test, in both branches, sets the same message:
                // strEditLabel, a line break, then strInfoLabel from the "Clear content" key.
                // strEditLabel is not set during a POST, so its part renders empty.
                if (Convert.ToInt64(form["postid"]) == 0)
                {
                    this.strMessage = (System.Convert.ToString(strEditLabel) + System.Convert.ToString("<br /> " + strInfoLabel));
                }
                else
                {
                    this.strMessage = (System.Convert.ToString(strEditLabel) + System.Convert.ToString("<br /> " + strInfoLabel));
                }
            }
            else
            {
                if (Convert.ToInt64(form["postid"]) == 0)
                {
                    this.strMessage = (System.Convert.ToString(strEditLabel) + System.Convert.ToString("<br /> " + strInfoLabel));
                }
                else
                {
                    this.strMessage = (System.Convert.ToString(strEditLabel) + System.Convert.ToString("<br /> " + strInfoLabel));
                }
            }
        }

        else
        {
            this.intModuleCode = Convert.ToInt64("7005000");
            // A title made only of two or more whitespace characters, an empty title, or empty
            // strPostContent rejects the save. A single-space title matches neither test and
            // passes. The content that is saved comes from strPostContentRichtext, not the field
            // checked here.
            if (Regex.IsMatch(System.Convert.ToString(form["strPostTitle"]), @"^[\s]{2,}$") == true ||
            System.Convert.ToString(form["strPostTitle"]) == System.Convert.ToString("") ||
            System.Convert.ToString(form["strPostContent"]) == System.Convert.ToString(""))
            {
                // The method returns before any database write, so isSaved stays false.
                this.strMessage = (System.Convert.ToString(strTitleLabel) + System.Convert.ToString(" "+ strContentLabel +" ") + System.Convert.ToString(strTitleLabel2) + System.Convert.ToString("和"+ strContentLabel+"都不能为空."+this.strClearLabel+""));
                return;
            }
            // The postid form field, not the query id, chooses between insert and update.
            this.intPostId = Convert.ToInt64(form["postid"]);
            if (this.intPostId == 0)
            {

                this.strMessage = "新增文章";
                //插入
                long intId = DataHelper.getMaxIDTask("PostId", "CmsPost");
                intItemId = DataHelper.setIDTask(intId);		
                // Single quotes in text values are doubled before they are placed in the
                // statement. IsPublished and IsAllowComment become 1 only when the form value
                // equals favourite.FavouriteValueYes, and 0 otherwise. CreateUser requires a
                // numeric user name.
                string xsq = System.Convert.ToString((((((((((("INSERT INTO CmsPost(PostId,IssueDate,Title,Content,IsPublished,IsAllowComment,ToUser,ToId,CreateUser,CreateDate)") + " VALUES(" + System.Convert.ToString(intItemId) + ",getdate()") + ",'" + System.Convert.ToString((((System.Convert.ToString(form["strPostTitle"]))))).Replace("'", "''") + "'") + ",'" + System.Convert.ToString((((System.Convert.ToString(form["strPostContentRichtext"]))))).Replace("'", "''") + "'") + "," + System.Convert.ToString(((System.Convert.ToString(form["isPublished"]) == System.Convert. ToString(favourite.FavouriteValueYes)) ? 1 : 0)) + "") + "," + System.Convert.ToString(((System.Convert.ToString(form["isAllowComment"]) == System.Convert. ToString(favourite.FavouriteValueYes)) ? 1 : 0)) + "") + ",'" + System.Convert.ToString(form["ToUser"]).Replace("'", "''") + "'") + ",'" + System.Convert.ToString(form["ToId"]).Replace("'", "''") + "'") + "," + System.Convert.ToString(Convert.ToInt64(this.User.Identity.Name)) + "") + ",getdate())") + "");
                DataHelper.ExecuteNonQuery(xsq);
                // The upload key becomes the new post id, so later attachment actions on the page
                // target the saved post.
                this.strTempGuid = Convert.ToString(intItemId);
            }
            else
            {
                this.strMessage = "更新文章";
                // intItemId is reset to the same constant as at the start of OnPost before it is
                // handed to DeleteOldFile.
                intItemId = 7005000;
                // The WHERE clause uses the "id" form field, with non-numeric values turned into
                // 0, rather than postid. A post with postid=12 but no id field therefore updates
                // PostId=0.
                DataHelper.ExecuteNonQuery(System.Convert.ToString(("UPDATE CmsPost SET ChangeUser=" + System.Convert.ToString(Convert.ToInt64(this.User.Identity.Name)))) + System.Convert.ToString(" ,ChangeDate=getdate() ,Title='") + System.Convert.ToString((((System.Convert.ToString(form["strPostTitle"]))))).Replace("'", "''") + "'" + System.Convert.ToString(" ,Content='" + System.Convert.ToString((((System.Convert.ToString(form["strPostContentRichtext"]))))).Replace("'", "''") + "'") + System.Convert.ToString(" ,IsPublished=" + System.Convert.ToString(((System.Convert.ToString(form["isPublished"]) == System.Convert.ToString(favourite.FavouriteValueYes)) ? 1 : 0)) + "") + System.Convert.ToString(" ,IsAllowComment=" + System.Convert.ToString(((System.Convert.ToString(form["isAllowComment"]) == System.Convert.ToString(favourite.FavouriteValueYes)) ? 1 : 0)) + "") + System.Convert.ToString(" ,ToUser='" + System.Convert.ToString(form["ToUser"]).Replace("'", "''") + "'") + System.Convert.ToString(" ,ToId='" + System.Convert.ToString(form["ToId"]).Replace("'", "''") + "'") + System.Convert.ToString(" WHERE PostId=" + System.Convert.ToString(Convert.ToInt64(!DataHelper.String_IsNumber(DataHelper.Request_Form(this.Request, "id")) ? System.Convert.ToString(0) : DataHelper.Request_Form(this.Request, "id"))) + "") + "");
                this.strTempGuid = Convert.ToString(form["postid"]);
                // After the update, DeleteOldFile runs and then every CmsFiles row for the post is
                // removed.
                FileUpload.DeleteOldFile(intItemId, favourite.FavouriteTypeFile);
                DataHelper.ExecuteNonQuery("DELETE FROM CmsFiles WHERE PostId=" + this.strTempGuid + "");
            }
            // isSaved becomes true only on the insert or update path.
            this.isSaved = true;
        }
        return;
    }
    public ActionResult OnPostDeleteFile()
    {
        // Without the CMS update privilege the handler returns 401 and touches nothing.
        if (!ZalvaDex.OA.Fun.isUserPrivMgmt(ZalvaDex.OA.MyOfficeDefine.OFFICE_CMS, ZalvaDex.OA.MyOfficeDefine.PRIV_UPDATE))
            return Unauthorized();
        // The id is normalized to its numeric string, so a missing or non-numeric value becomes
        // "0".
        string strId = System.Convert.ToString(Convert.ToInt64(!DataHelper.String_IsNumber(DataHelper.QS(this.Request, "id")) ? System.Convert.ToString(0) : DataHelper.QS(this.Request, "id")));
        // Nothing in this handler assigns intItemId, so it is still 0 here.
        FileUpload.DeleteOldFile(intItemId, favourite.FavouriteTypeFile);
        DataHelper.ExecuteNonQuery(System.Convert.ToString("DELETE FROM CmsFiles WHERE PostId=" + strId + ""));
        // The redirect sends the browser back to the edit page with the smalltype query value and
        // the normalized id.
        return Redirect(("edit?SmallType=" + System.Convert.ToString(DataHelper.QS(this.Request, "smalltype")) + "&ID=" + strId + ""));
    }
    /// <summary>
    /// Streams a JPEG from Files/Temp under the current directory; the picturename query value
    /// selects the file prefix and the width passed to getPhotoInfo.
    /// </summary>
    public ActionResult OnGetHomePicture()
    {

        double number = 0;
        double dblPictureInfoHeight = 0;

        modPic modPic = new modPic(this.HttpContext);
        if (DataHelper.QS(this.Request, "picturename") == "W400")
        {
            // strTempGuid is bound from the query, so with strTempGuid=abc the path ends in
            // Files/Temp/HomeTop400_310abc.jpg.
            string sFile = System.Convert.ToString(((System.Convert.ToString((Path.Combine(Directory.GetCurrentDirectory(), "Files/Temp/") + "HomeTop400_310") + this.strTempGuid) + ".jpg")));
            double height = 0;
            double width = 0;
            // getPhotoInfo is called with the photo query value and a limit of 310, filling the
            // ref values.
            string strError = modPic.getPhotoInfo(System.Convert.ToString(DataHelper.QS(this.Request, "photo")), ref height, ref number, ref dblPictureInfoHeight,
            ref width, 310);
            if (System.IO.File.Exists(System.Convert.ToString(sFile)) != true)
            {
                return null;
            }
            using (FileStream fs = System.IO.File.OpenRead(System.Convert.ToString(sFile))) {
            using (BinaryReader r = new BinaryReader(fs))
            {
                // The whole file is read into memory; the int cast limits it to lengths below 2
                // GB.
                return File(r.ReadBytes((int) fs.Length),"image/jpeg");
            }
            }

        }
        else if (DataHelper.QS(this.Request, "picturename") == "W200")
        {
            // This is the same flow with the HomeBottom200_110 prefix and a limit of 110.
            string sFile = System.Convert.ToString(((System.Convert.ToString(Path.Combine(Directory.GetCurrentDirectory(), "Files/Temp/")) + "HomeBottom200_110") + System.Convert.ToString(this.strTempGuid)) + ".jpg");
            double height = 0;
            double width = 0;
            string strError = modPic.getPhotoInfo(System.Convert.ToString(DataHelper.QS(this.Request, "photo")), ref height, ref number, ref dblPictureInfoHeight,
            ref width, 110);
            if (System.IO.File.Exists(System.Convert.ToString(sFile)) != true)
            {
                return null;
            }
            using (FileStream fs = System.IO.File.OpenRead(System.Convert.ToString(sFile))) {
            using (BinaryReader r = new BinaryReader(fs))
            {
                return File(r.ReadBytes((int) fs.Length),"image/jpeg");
            }
            }

        }
        // Any picturename other than W400 or W200 returns null without reading a file.
        return null;

    }
}
