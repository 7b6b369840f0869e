/*
 * Shows the minutes written for one meeting and lets a participant or the responsible person add a
 * new entry. Both handlers require the meeting view_record signature. They act only when the
 * meeting exists, its State is false and the UserId signature matches its Participant or
 * ResponsiblePerson. OnGet reads every minutes row into listRecord, mapping stored per-record
 * attachment paths to shared display paths. OnPost inserts a record to get its Id, maps the
 * submitted content back to Id-specific paths, moves temp uploads there and updates the record.
 * The new Id is then stored encrypted in an intRecordId cookie, the name record_edit reads.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Extensions;
using System.Data;
using System.Web;
using ExpressOA.Common;
using Brasator.FlowCore.Office;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.meeting
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class recordModel : PageModel
    {
        private readonly IStringLocalizer<recordModel> _stringLocalizer;

        public recordModel(IStringLocalizer<recordModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty(Name = "id", SupportsGet = true)]
        public long intMeetingId { get; set; }
        /// <summary>
        /// Both handlers overwrite this with MeetingService().Get; an Id above 0 means the meeting
        /// was found.
        /// </summary>
        public MeetingData meetingData = new();

        public List<MeetingMinutesData> listRecord = new List<MeetingMinutesData>();
        public string strMeetingTitle = string.Empty;
        public string strDeptName = string.Empty;
        public string strUserName = string.Empty;
        public string strCreateTime = string.Empty;

        [BindProperty]
        public string strRecordContent { get; set; } = string.Empty;

        [BindProperty]
        public string strTempGuid { get; set; } = string.Empty;

        public long intMaxFileSize;
        public string strAttachMaxSize = string.Empty;
        public string strStorageError = string.Empty;
        public bool isPosted = false;
        public string strMessage = string.Empty;
		public void OnGet()
		{
            if (string.IsNullOrEmpty(MyAuth.GetSignature("admin")))
            {   //没有登陆用户，请重新登陆
                HttpContext.Session.Clear();
                MyHttpContext.Redirect($"/Account/Signin?redirect={HttpUtility.UrlEncode(MyHttpContext.Current.Request.GetEncodedUrl())}");
                return;
            }

            if (string.IsNullOrEmpty(MyAuth.GetSignature("meeting", "view_record")))
            {
                strMessage = _stringLocalizer["Get2.Error1"];
                return;
            }

            isPosted = false;

            if (intMeetingId != null && intMeetingId > 0)
			{
                string strUserId = MyAuth.GetSignature("UserId");

                meetingData = new MeetingService().Get(intMeetingId);
                if (meetingData.Id > 0)
                {
                    if (!meetingData.State)
                    {
                        strDeptName = meetingData.Dname.ToString();
                        strMeetingTitle = meetingData.Title.ToString();

                        // Titles longer than 60 characters are cut to 60 plus "..."; for example,
                        // 75 characters become 63.
                        if (strMeetingTitle.Length > 60)
                            strMeetingTitle = strMeetingTitle[..60] + "...";

                        Int64 intParticipantId = Convert.ToInt64(meetingData.Participant);
                        Int64 intResponsiblePerson = Convert.ToInt64(meetingData.ResponsiblePerson);

                        // Access needs the raw UserId signature to equal the decimal text of
                        // either the participant or the responsible person.
                        if (intParticipantId.ToString() == strUserId || intResponsiblePerson.ToString() == strUserId)
                        {
                            int intRowCount = 0;
                            MeetingMinutesData paramRecord = new();
                            int intCrystal = paramRecord.Crystal;
                            // intDigits is 2 to the power 40, passed with the Crystal to the
                            // cookie number encryption and decryption.
                            long intDigits = (long)MyMath.Pow(2, 40);
                            IVariable objVariable = new MyVariableClientCore();
                            // The meeting id is stored with a lifetime argument of 15 * 60 = 900.
                            objVariable.SetCookie("intMeetingId", meetingData.Id.ToString(), 15 * 60);

                            long intRecordId = MyCookie.DecryptNumber(
                                objVariable.GetCookie("intRecordId"),
                                intDigits,
                                intCrystal);

                            // GetList fills the reader and row count through ref parameters; the
                            // reader is read to the end and closed below.
                            IDataReader dtlReader = null!;
                            new MeetingMinutesService().GetList(
                                    ref dtlReader,
                                    ref intRowCount,
                                    meetingData.Id,
                                    ""
                            );

                            strCreateTime = meetingData.CreateTime.ToString("yyyy-MM-dd HH:mm");
                            listRecord = [];

                            while (dtlReader.Read())
                            {
                                MeetingMinutesData objRecord = new()
                                {
                                    Id = Convert.ToInt32(dtlReader["Id"]),
                                    MeetingId = Convert.ToInt32(dtlReader["MeetingId"]),
                                    Participant = Convert.ToInt64(dtlReader["Participant"]),
                                    Content = Convert.ToString(dtlReader["Content"])!,
                                    CreateTime = Convert.ToDateTime(dtlReader["CreateTime"]),
                                    UpdateTime = Convert.ToDateTime(dtlReader["UpdateTime"])
                                };

                                // strUserName ends up holding the Truename of the last row read
                                // and stays empty when there are no rows.
                                strUserName = Convert.ToString(dtlReader["Truename"])!;
								// Stored content points at per-record folders
								// attachment_repair/clientimg/<Id> and file/<Id>. For display
								// these become the shared attachment_meeting paths, the reverse of
								// the mapping OnPost applies.
								objRecord.Content = objRecord.Content.Replace(Systemconstant.VirtualUploads + "/attachment_repair/clientimg/" + objRecord.Id, Systemconstant.VirtualUploads2 + "/attachment_meeting/clientimg");
								objRecord.Content = objRecord.Content.Replace(Systemconstant.VirtualUploads + "/attachment_repair/file/" + objRecord.Id, Systemconstant.VirtualUploads2 + "/attachment_meeting/file");
								listRecord.Add(objRecord);
                            }
                            dtlReader.Close();

							// Upload limits are set only when the user passed the access check.
							strAttachMaxSize = SystemConfig.AttachMaxSize.ToString();
							intMaxFileSize = SystemConfig.AttachMaxCount * SystemConfig.AttachMaxSize;
						}
					}
                }
            }
		}

		/// <summary>
		/// Adds one minutes entry for the current user, then sends them back to this page.
		/// </summary>
		public void OnPost()
		{
            isPosted = true;

            if (string.IsNullOrEmpty(MyAuth.GetSignature("meeting", "view_record")))
            {
                strMessage = _stringLocalizer["Get2.Error1"];
                return;
            }

            if (ModelState.IsValid)
            {
                if (intMeetingId != null && intMeetingId > 0)
				{

					string strUserId = MyAuth.GetSignature("UserId");

                    // The Crystal of a fresh MeetingMinutesData is stored on the new record.
                    MeetingMinutesData paramRecord = new();
                    int intCrystal = paramRecord.Crystal;
                    long intDigits = (long)MyMath.Pow(2, 40);

                    MyVariableConfigService myVariable = new MyVariableConfigService();
                    myVariable.SetCookie("intMeetingId", intMeetingId.ToString(), 15 * 60);

                    meetingData = new MeetingService().Get(intMeetingId);
                    if (meetingData.Id > 0)
                    {
                        if (!meetingData.State)
                        {
                            Int64 intParticipantId = Convert.ToInt64(meetingData.Participant);
                            Int64 intResponsiblePerson = Convert.ToInt64(meetingData.ResponsiblePerson);

                            if( intParticipantId.ToString() == strUserId || intResponsiblePerson.ToString() == strUserId)
                            {
                                MeetingMinutesData objRecord = new MeetingMinutesData();
                                {
                                    objRecord.MeetingId = meetingData.Id;
                                    Int64 intParticipant = Convert.ToInt64(strUserId);
                                    objRecord.Participant = intParticipant;
                                    // The record is inserted before its content is set, and the Id
                                    // it then carries names the storage folders below. Update is
                                    // called later, once content and Crystal are set.
                                    objRecord.Insert2();
                                    // For example,
                                    // VirtualUploads2/attachment_meeting/clientimg/a.png becomes
                                    // VirtualUploads/attachment_repair/clientimg/<Id>/a.png.
                                    strRecordContent = strRecordContent.Replace(Systemconstant.VirtualUploads2 + "/attachment_meeting/clientimg", Systemconstant.VirtualUploads + "/attachment_repair/clientimg/" + objRecord.Id);
                                    strRecordContent = strRecordContent.Replace(Systemconstant.VirtualUploads2 + "/attachment_meeting/file", Systemconstant.VirtualUploads + "/attachment_repair/file/" + objRecord.Id);
                                    objRecord.Content = strRecordContent;
                                    objRecord.Crystal = intCrystal;
                                }

                                // Temp uploads are moved only when ValidateTempId accepts the
                                // GUID; the temp folder path is TempPath with {guid} replaced.
                                if (OfficeStorage.ValidateTempId(strTempGuid))
                                {
                                    string strTempPath = SystemConfig.TempPath.Replace("{guid}", strTempGuid);

                                    string clientimgSource = Path.Combine(strTempPath, "clientimg");
                                    string clientimgTarget = SystemConfig.AttachmentPath + "/attachment_repair/clientimg/" + objRecord.Id;

                                    string fileSource = Path.Combine(strTempPath, "file");
                                    string fileTarget = SystemConfig.AttachmentPath + "/attachment_repair/file/" + objRecord.Id;

                                    if (Directory.Exists(clientimgSource) && Directory.GetFiles(clientimgSource)?.Length != 0)
                                    {
                                        Check.Directory(clientimgTarget);
                                        MyIO.CopyDir(clientimgSource, clientimgTarget);
                                        Directory.Delete(clientimgSource, true);
                                    }

                                    if (Directory.Exists(fileSource) && Directory.GetFiles(fileSource)?.Length != 0)
                                    {
                                        Check.Directory(fileTarget);
                                        MyIO.CopyDir(fileSource, fileTarget);
                                        // After files are copied the whole temp folder is removed;
                                        // when no files were uploaded, the temp folder is left in
                                        // place.
                                        Directory.Delete(strTempPath, true);
                                    }
                                }

                                // Only a positive update count stores the new record id in the
                                // cookie.
                                int intCnt = objRecord.Update();

                                if (intCnt > 0)
                                {
                                    MeetingMinutesData paramRecord2 = new();
                                    int intCrystal2 = paramRecord2.Crystal;
                                    MyVariableConfigService myVariableConfigService = new MyVariableConfigService();
                                    // Encrypted with the same arguments record_edit passes to
                                    // DecryptNumber: 2 to the power 40 and a fresh instance's
                                    // Crystal.
                                    myVariableConfigService.SetCookie("intRecordId", MyCookie.EncryptNumber(objRecord.Id, intDigits, intCrystal2), 15 * 60);
                                }
                            }
                        }
                    }

                    // With a valid model and a positive id, the user is redirected here whether or
                    // not a record was saved.
                    MyHttpContext.Redirect("/office/meeting/record?id=" + intMeetingId);
                }
            }

            // Display fields are reset, then any "error" cookie is moved into strMessage and
            // expired by giving it an Expires one minute in the past.
            strMeetingTitle = string.Empty;
			strDeptName = string.Empty;
			strUserName = string.Empty;
			strCreateTime = string.Empty;
			listRecord = [];

			strMessage = HttpUtility.UrlDecode(Request.Cookies["error"]);
			MyHttpContext.SetCookie("error", "", "Expires=" + DateTime.Now.AddMinutes(-1).ToString("R", System.Globalization.CultureInfo.GetCultureInfo("en-US")));
		}
    }
}
