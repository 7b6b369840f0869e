/*
 * Keeps, for each user, the set of attachment ids that user may open, stored in the process-wide
 * MemoryCache under a key built from the user id. Add registers an id; OfficeStorage.Display calls
 * it when it renders a list. Contains answers whether an id was registered, and Remove or ClearAll
 * withdraw one id or the whole entry. A single static lock guards the read-modify-write of every
 * user's list. Each Add resets a sliding expiry of 12 hours.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Runtime.Serialization;
using System.Runtime.Caching;
namespace Brasator.FlowCore.Office
{
    public class OfficeFileAccessId
    {
        /// <summary>
        /// One lock shared by all users serializes every list change and lookup, because
        /// List&lt;string&gt; is not thread-safe.
        /// </summary>
        private static readonly object locker = new object();

        /// <summary>
        /// 缓存键（每个用户一项，滑动过期 12 小时）
        /// </summary>
        private static string Key(string userId) => "OfficeFileAccessId:" + userId;

        private static OfficeFileAccessData Get(string userId) => MemoryCache.Default.Get(Key(userId)) as OfficeFileAccessData;

        /// <summary>
        /// 允许用户打开该附件编码下的文件（页面显示附件时调用）
        /// </summary>
        public static void Add(string userId, string attachmentId)
        {
            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(attachmentId))
                return;
            lock (locker)
            {
                // A missing or expired entry starts a fresh empty list, and ids already present
                // are skipped so the list stays a set.
                OfficeFileAccessData data = Get(userId) ?? new OfficeFileAccessData { AttachmentIds = new List<string>() };
                if (!data.AttachmentIds.Contains(attachmentId))
                    data.AttachmentIds.Add(attachmentId);
                // Set runs even when the entry already existed, which stores it again with a fresh
                // 12-hour sliding window.
                MemoryCache.Default.Set(Key(userId), data, new CacheItemPolicy { SlidingExpiration = TimeSpan.FromHours(12) });
            }
        }
        public static void Remove(string userId, string attachmentId)
        {
            lock (locker)
            {
                // Edits the cached list in place without calling Set, so the expiry is not
                // refreshed. A user with no entry is a no-op.
                Get(userId)?.AttachmentIds.Remove(attachmentId);
            }
        }
        /// <summary>
        /// 用户是否可以打开该附件编码下的文件
        /// </summary>
        public static bool Contains(string userId, string attachmentId)
        {
            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(attachmentId))
                return false;
            lock (locker)
            {
                OfficeFileAccessData data = Get(userId);
                return data != null && data.AttachmentIds.Contains(attachmentId);
            }
        }
        public static void ClearAll(string userId)
        {
            // Drops the user's whole entry at once.
            MemoryCache.Default.Remove(Key(userId));
        }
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
