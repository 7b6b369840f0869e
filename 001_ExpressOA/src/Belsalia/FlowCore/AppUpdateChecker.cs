/*
 * Data holders for update-check information. AppUpdateResponseData carries name, version, notes
 * and login prompt, with default values for version and notes. AppUpdateCheckerData holds only the
 * notes and prompt, marked for data-contract serialization.
 */
using Microsoft.AspNetCore.WebUtilities;
using System.Runtime.Serialization;

namespace Belsalia.FlowCore
{
    #region 响应 - Response

    internal class AppUpdateResponseData
    {
        /// <summary>
        /// 软件名称
        /// </summary>
        public string SoftwareName { get; set; }
        /// <summary>
        /// 最新版本号码
        /// </summary>
        public string LatestVersion { get; set; } = "0.0.1.0";
        /// <summary>
        /// 最新发行自述
        /// </summary>
        public string LatestReleaseNotes { get; set; } = "";
        /// <summary>
        /// 登录前提示框
        /// </summary>
        public string PromptBeforeLogin { get; set; }
        /// <summary>
        /// Plain strings that nothing in this type sets or checks.
        /// </summary>
        public string ResponseTimestamp { get; set; }
        public string ResponseSignature { get; set; }
    }

    /// <summary>
    /// Name and Namespace fix the serialized element name, so renaming the class leaves existing
    /// serialized data readable only while these stay the same.
    /// </summary>
    [DataContract(Name = "AppUpdateCheckerData", Namespace = "http://www.belsalia.com")]
    [Serializable]
    [KnownType(typeof(AppUpdateCheckerData))]
    internal class AppUpdateCheckerData
    {
        [DataMember]
        public string LatestReleaseNotes;
        [DataMember]
        public string PromptBeforeLogin;
    }
    #endregion
}
