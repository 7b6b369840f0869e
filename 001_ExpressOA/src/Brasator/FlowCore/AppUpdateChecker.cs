/*
 * Declares the data shapes for an application update check and a checker class that exposes two of
 * those texts. AppUpdateResponseData holds six response strings: name, version, release notes,
 * login prompt, timestamp and signature. AppUpdateCheckerData is a serializable record carrying
 * only the release notes and the login prompt. AppUpdateChecker takes an IHttpClientFactory and a
 * culture string in its constructor. It publishes LatestReleaseNotes and PromptBeforeLogin as
 * read-only properties, with a public timestamp check and private version and hash helpers beside
 * them.
 */
using Microsoft.Extensions.Configuration;
using System;
using System.Net.Http;
using System.Runtime.Serialization;
using System.IO.Compression;
using System.Security.Cryptography;

namespace Brasator.FlowCore
{
    /// <summary>
    /// A mutable holder whose six properties each read and write their own private backing field.
    /// No check is made on set, so any of them may be null.
    /// </summary>
    class AppUpdateResponseData
    {
        private string _SoftwareName;
        private string _LatestVersion;
        private string _LatestReleaseNotes;
        private string _PromptBeforeLogin;
        private string _ResponseTimestamp;
        private string _ResponseSignature;

        public string SoftwareName { get => _SoftwareName; set => _SoftwareName = value; }
        public string LatestVersion { get => _LatestVersion; set => _LatestVersion = value; }
        public string LatestReleaseNotes { get => _LatestReleaseNotes; set => _LatestReleaseNotes = value; }
        public string PromptBeforeLogin { get => _PromptBeforeLogin; set => _PromptBeforeLogin = value; }
        public string ResponseTimestamp { get => _ResponseTimestamp; set => _ResponseTimestamp = value; }
        public string ResponseSignature { get => _ResponseSignature; set => _ResponseSignature = value; }
    }



    /// <summary>
    /// With DataContract and an explicit Name and Namespace, DataContractSerializer writes only the
    /// fields marked DataMember, so a new field needs that attribute to be serialized.
    /// </summary>
    [Serializable]
    [DataContract(Name = "AppUpdateCheckerData", Namespace = "http://schemas.example")]
    [KnownType(typeof(AppUpdateCheckerData))]
    class AppUpdateCheckerData
    {
        [DataMember] public string LatestReleaseNotes;
        [DataMember] public string PromptBeforeLogin;

    }

    public class AppUpdateChecker
    {
        private readonly System.Net.Http.IHttpClientFactory _httpClientFactory;
        private AppUpdateCheckerData checkerData;

        public AppUpdateChecker(System.Net.Http.IHttpClientFactory httpClientFactory, string strCurrentCulture)
        {
        }

        public string LatestReleaseNotes
        {
            get
            {
                return null;
            }
        }

        public string PromptBeforeLogin
        {
            get
            {
                return null;
            }
        }


        /// <summary>
        /// The signature matches System.Runtime.Caching's CacheEntryRemovedCallback delegate, so
        /// the method can be assigned to a CacheItemPolicy's RemovedCallback.
        /// </summary>
        private void CacheRemovedCallback(System.Runtime.Caching.CacheEntryRemovedArguments arguments)
        {
        }

        public Boolean ValidTimestamp(string timestampText)
        {
            return true;
        }

        private Boolean ValidLatestVersion(string strLatestVersion, string strCurrentVersion)
        {
            return true;
        }

        private string Sha256Hash(string rawData)
        {
            return null;
        }

        private string md5HashString(string input)
        {
            return null;
        }
    }
}
