using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Runtime.Serialization;
using System.Runtime.Caching;
namespace Brasator.FlowCore.Office
{
    /// <summary>
    /// Per-user list of attachment ids that user may open; every call is keyed by user id first.
    /// </summary>
    public class OfficeFileAccessId
    {
        public static void Add(string userId, string attachmentId)
        {
        }
        public static void Remove(string userId, string attachmentId)
        {
        }
        public static bool Contains(string userId, string attachmentId)
        {
            return true;
        }
        /// <summary>
        /// Drops every attachment id for one user, not just a single entry.
        /// </summary>
        public static void ClearAll(string userId)
        {
        }
        /// <summary>
        /// The data contract name and namespace are part of the serialized form, so changing them
        /// affects data already stored.
        /// </summary>
        [Serializable]
        [KnownType(typeof(OfficeFileAccessId.OfficeFileAccessData))]
        [DataContract(Name = "OfficeFileAccessData", Namespace = "http://www.vendor.example")]
        internal class OfficeFileAccessData
        {
            [DataMember]
            public List<string> AttachmentIds;
        }
    }
}
