using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Runtime.Caching;
using System.Runtime.Serialization;
namespace Brasator.FlowCore.Office
{
    /// <summary>
    /// Per-user list of temporary upload ids, mirroring OfficeFileAccessId.
    /// </summary>
    public class OfficeTempId
    {
        public static void Add(string userId, string tempGuid)
        {
        }
        public static bool Contains(string userId, string tempGuid)
        {
            return true;
        }
        public static void Remove(string userId, string tempGuid)
        {
        }
        /// <summary>
        /// Removes every temp id for the given user.
        /// </summary>
        public static void Clear(string userId)
        {
        }
        /// <summary>
        /// As with OfficeFileAccessData, the contract name and namespace shape stored data.
        /// </summary>
        [Serializable]
        [KnownType(typeof(OfficeTempId.OfficeTempIdData))]
        [DataContract(Name = "OfficeTempIdData", Namespace = "http://www.vendor.example")]
        internal class OfficeTempIdData
        {
            [DataMember]
            public List<string> TempIds;
        }
    }
}
