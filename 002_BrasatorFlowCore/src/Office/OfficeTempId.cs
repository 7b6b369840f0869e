/*
 * Records, for each user, which temporary upload ids were issued to that user, in the process-wide
 * MemoryCache under a key derived from the user id. OfficeStorage.GenerateUniqueTempId registers
 * new ids through Add, and Contains tells whether an id belongs to the user. Remove or Clear
 * withdraw one id or all of them. A single static lock guards every change and lookup of the
 * per-user lists, and each Add resets a 12-hour sliding expiry.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Runtime.Caching;
using System.Runtime.Serialization;
namespace Brasator.FlowCore.Office
{
    public class OfficeTempId
    {
        private static readonly object locker = new object();

        /// <summary>
        /// 缓存键（每个用户一项，滑动过期 12 小时）
        /// </summary>
        private static string Key(string userId) => "OfficeTempId:" + userId;

        private static OfficeTempIdData Get(string userId) => MemoryCache.Default.Get(Key(userId)) as OfficeTempIdData;

        /// <summary>
        /// 登记用户的临时上传编号
        /// </summary>
        public static void Add(string userId, string tempGuid)
        {
            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(tempGuid))
                return;
            lock (locker)
            {
                // An absent or expired entry starts an empty list, and an id already present is
                // not added twice.
                OfficeTempIdData data = Get(userId) ?? new OfficeTempIdData { TempIds = new List<string>() };
                if (!data.TempIds.Contains(tempGuid))
                    data.TempIds.Add(tempGuid);
                // Storing the entry again on every Add restarts its sliding window.
                MemoryCache.Default.Set(Key(userId), data, new CacheItemPolicy { SlidingExpiration = TimeSpan.FromHours(12) });
            }
        }
        /// <summary>
        /// 临时上传编号是否属于该用户
        /// </summary>
        public static bool Contains(string userId, string tempGuid)
        {
            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(tempGuid))
                return false;
            lock (locker)
            {
                OfficeTempIdData data = Get(userId);
                // False for an empty argument, for a user without an entry, or for an id that was
                // never added.
                return data != null && data.TempIds.Contains(tempGuid);
            }
        }
        public static void Remove(string userId, string tempGuid)
        {
            lock (locker)
            {
                // Edits the list in place without storing it again, so the expiry is not extended.
                // A user with no entry is a no-op.
                Get(userId)?.TempIds.Remove(tempGuid);
            }
        }
        public static void Clear(string userId)
        {
            MemoryCache.Default.Remove(Key(userId));
        }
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
