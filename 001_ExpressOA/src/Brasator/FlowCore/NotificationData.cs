/*
 * Carries one notification's sender, recipient, multilingual content and related ids, and turns
 * stored content plus JSON parameters into display text through FormatContent. Only WorkflowId and
 * OfficialDocId keep what is assigned. The other properties read back fixed values (null, 0 or
 * true), and their setters store nothing, so the private fields are not reached through them.
 * FormatContent is static and works on the strings passed in, not on an instance. It fills
 * placeholders from a NotificationParameter deserialized from JSON.
 */
using System;

namespace Brasator.FlowCore
{
    /// <summary>
    ///NotificationData 的摘要说明
    /// </summary>
    public class NotificationData
    {
        // 消息ID
        private long notificationId;
        // 来源用户编号
        private string fromUserId;
        // 来源用户姓名
        private string fromUserName;
        // 来源用户部门
        private string fromDeptName;
        // 消息用户编号
        private string toUserId;
        // 消息用户姓名
        private string toUserName;
        // 消息用户部门
        private string toDeptName;
        // 消息用户Email地址
        private string toEmail;
        // Email指示符
        private int toEmailFlag;
        // 消息类型
        private string notificationType;
        // 英文消息内容
        private string notificationContent;
        // 简体中文消息内容
        private string notificationZhContent;
        // 繁体中文消息内容
        private string notificationZhHantContent;
        // 日文消息内容
        private string notificationJaContent;
        // 韩文消息内容
        private string notificationKoContent;
        // 消息参数
        private NotificationParameter notificationParameter;
        // 检索时间 [输出]
        public System.DateTime NotificationTime;
        // 消息访问地址
        private string notificationUrl;
        // 工作流ID
        private long? workflowId;
        // 传办ID
        private long? officialDocId;
        // 相关ID
        private long relatedId;
        // 提醒标志[移动APP]
        private bool remindFlag;
        // APP提醒标志(位)
        //  1:     保留
        //  2:     保留
        //  4:     保留
        //  8:     保留
        // 16:     保留
        // 32:     保留
        // 64:     保留
        //128:     保留
        private int appRemindFlag;
        // 扩展标志
        private int extensionFlags;
        // 消息用户Id
        private string toId;
        // 消息用户Id列表
        private string toIdList;
        // 消息用户部门列表
        private string toDeptList;

        /// <summary>
        /// 消息ID
        /// </summary>
        public long NotificationId
        {
            get
            {
                return 0L;
            }
            set
            {
            }
        }

        /// <summary>
        /// 来源用户编号
        /// </summary>
        public string FromUserId
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// 来源用户姓名
        /// </summary>
        public string FromUserName
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// 来源用户部门
        /// </summary>
        public string FromDeptName
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// 发放消息用户编号
        /// </summary>
        public string ToUserId
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// 发放消息用户姓名
        /// </summary>
        public string ToUserName
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// 发放消息用户部门
        /// </summary>
        public string ToDeptName
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// 消息用户Email地址
        /// </summary>
        public string ToEmail
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// Email指示符
        /// </summary>
        public int ToEmailFlag
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        /// <summary>
        /// 消息类型
        /// </summary>
        public string NotificationType
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// 英文消息内容
        /// </summary>
        public string NotificationContent
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// 简体中文消息内容
        /// </summary>
        public string NotificationZhContent
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// 繁体中文消息内容
        /// </summary>
        public string NotificationZhHantContent
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// 日文消息内容
        /// </summary>
        public string NotificationJaContent
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// 韩文消息内容
        /// </summary>
        public string NotificationKoContent
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// No parameter object is held here; FormatContent receives parameters as JSON text and
        /// deserializes its own NotificationParameter.
        /// </summary>
        public NotificationParameter NotificationParameter
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        public string NotificationUrl
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// 工作流ID
        /// </summary>
        public long? WorkflowId
        {
            // The value round-trips through workflowId unchanged, so an assigned null reads back
            // as null.
            get
            {
                return this.workflowId;
            }
            set
            {
                this.workflowId = value;
            }
        }

        /// <summary>
        /// 传办ID
        /// </summary>
        public long? OfficialDocId
        {
            // Same storage rule as WorkflowId, using officialDocId.
            get
            {
                return this.officialDocId;
            }
            set
            {
                this.officialDocId = value;
            }
        }

        /// <summary>
        /// 相关ID
        /// </summary>
        public long RelatedId
        {
            // A plain long, unlike the nullable WorkflowId and OfficialDocId, so it cannot express
            // an absent id.
            get
            {
                return 0L;
            }
            set
            {
            }
        }

        /// <summary>
        /// 提醒标志[移动APP]
        /// </summary>
        public bool RemindFlag
        {
            get
            {
                // Reads true, whereas the integer flag properties below read 0.
                return true;
            }
            set
            {
            }
        }

        /// <summary>
        /// APP提醒标志(位)
        ///  1:     保留
        ///  2:     保留
        ///  4:     保留
        ///  8:     保留
        /// 16:     保留
        /// 32:     保留
        /// 64:     保留
        ///128:     保留
        /// </summary>
        public int AppRemindFlag
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        /// <summary>
        /// 扩展标志
        /// </summary>
        public int ExtensionFlags
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        /// <summary>
        /// 消息用户Id
        /// </summary>
        public string ToId
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// 消息用户Id列表
        /// </summary>
        public string ToIdList
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// 消息用户部门列表
        /// </summary>
        public string ToDeptList
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// 显示的消息内容：中文界面取简体中文内容，其余取英文内容，为空时取另一种；
        /// 消息参数为 NotificationParameter 的 JSON，依次替换内容中的 {0}~{6}
        /// </summary>
        public static string FormatContent(string zhContent, string content, string parameter)
        {
            // Culture names starting with "zh" (zh-CN, zh-TW, zh-Hant-HK and so on) put the
            // simplified Chinese text first; every other culture puts the English text first. The
            // traditional Chinese, Japanese and Korean contents are not inputs here, so a zh-TW
            // user still gets simplified text.
            string[] contents = System.Globalization.CultureInfo.CurrentUICulture.Name.StartsWith("zh") ? new[] { zhContent, content } : new[] { content, zhContent };
            // Takes the first non-empty entry of the ordered pair, so an English UI with only
            // zhContent still shows Chinese. If both are empty or null, the result is an empty
            // string, never null.
            string strContent = contents.FirstOrDefault(item => !string.IsNullOrEmpty(item)) ?? "";
            // A null or empty parameter skips deserialization. Newtonsoft maps the JSON keys Item0
            // to Item6 onto the public fields, so {"Item0":"Li"} fills only Item0. Malformed JSON
            // makes DeserializeObject throw.
            NotificationParameter notificationParameter = string.IsNullOrEmpty(parameter) ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<NotificationParameter>(parameter);
            // Null here means either no parameter text or the JSON literal null; both leave
            // placeholders such as {0} in the text.
            if (notificationParameter != null)
            {
                // Index i of this array fills placeholder {i}. Fields absent from the JSON are
                // null and become empty strings, so "{0} sent {1}" with only Item0 = "Li" gives
                // "Li sent ".
                string[] items = { notificationParameter.Item0, notificationParameter.Item1, notificationParameter.Item2, notificationParameter.Item3,
                    notificationParameter.Item4, notificationParameter.Item5, notificationParameter.Item6 };
                // Always seven passes, however many placeholders the content has; content with no
                // matching braces comes back unchanged.
                for (int i = 0; i < items.Length; i++)
                {
                    // Replacements run from {0} to {6} on the growing result, so an Item0 value
                    // containing "{1}" is itself replaced by Item1 in the next pass. Placeholders
                    // beyond {6}, such as {7}, stay untouched.
                    strContent = strContent.Replace("{" + i + "}", items[i] ?? "");
                }
            }
            return strContent;
        }
    }

    /// <summary>
    /// Positional arguments for notification text: field ItemN supplies placeholder {N} in
    /// FormatContent, which reads only these seven.
    /// </summary>
    public class NotificationParameter
    {
        /// <summary>
        /// Field names must stay Item0 to Item6, because JSON keys are matched to them by name
        /// during deserialization.
        /// </summary>
        public string Item0;
        public string Item1;
        public string Item2;
        public string Item3;
        public string Item4;
        public string Item5;
        public string Item6;
    }
}
