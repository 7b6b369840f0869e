/*
 * Queries and changes contact records through a DbHelper created for each call and disposed in
 * finally. Every read and the delete choose between public contacts and one user's own contacts.
 * With isPublic a fixed fragment is used; otherwise the escaped userId is put into the filter.
 * Results map to ContactData.
 */
using System;
using System.Collections.Generic;
using FlowCore.Core;
namespace Brasator.FlowCore.Office
{
    public class ContactDao
    {
        /// <summary>
        /// Doubles each single quote, so O'Neil becomes O''Neil; null comes back as null, which
        /// string concatenation turns into empty text.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public static List<ContactData> GetAll(bool isPublic, int groupId = 0, string userId = "")
        {
            DbHelper helper = DbHelper.Create();
            try
            {
                // The filter is put together in this order: fragments 124 and 125, the owner part,
                // fragment 128, then a group part. A groupId of 5 puts 5 between fragments 129 and
                // 130, while 0 or any negative id uses fragment 131 instead.
                DbTable table = helper.Select("*", ProtectedStrings.Get(124) + ProtectedStrings.Get(125) + (isPublic ? ProtectedStrings.Get(126) : SqlEscape(userId) + ProtectedStrings.Get(127)) + ProtectedStrings.Get(128) + ((groupId > 0) ? (ProtectedStrings.Get(129) + groupId + ProtectedStrings.Get(130)) : ProtectedStrings.Get(131)), null, null, ProtectedStrings.Get(132));
                return table.Rows.ToList<ContactData>();
            }
            finally
            {
                helper.Dispose();
            }
        }

        public static void Insert(ContactData data)
        {
            DbHelper helper = DbHelper.Create();

            try
            {
                helper.Insert(ProtectedStrings.Get(133), data);
            }
            finally
            {
                helper.Dispose();
            }
        }

        public static void Update(ContactData data)
        {
            DbHelper helper = DbHelper.Create();

            try
            {
                helper.Update(ProtectedStrings.Get(134), data, ProtectedStrings.Get(135) + data.ContactId.ToString());
            }
            finally
            {
                helper.Dispose();
            }
        }

        public static bool Delete(long contactId, bool isPublic, string userId = "")
        {
            DbHelper helper = DbHelper.Create();

            try
            {
                string where = ProtectedStrings.Get(136) + (isPublic ? ProtectedStrings.Get(137) : SqlEscape(userId) + ProtectedStrings.Get(138)) + ProtectedStrings.Get(139);
                helper.Delete(ProtectedStrings.Get(140), where);

                // True is returned whenever helper.Delete comes back without throwing; an
                // exception reaches the caller after the helper is disposed.
                return true;
            }
            finally
            {
                helper.Dispose();
            }
        }

        public static ContactData Get(long contactId, bool isPublic, string userId = "")
        {
            DbHelper helper = DbHelper.Create();
            try
            {
                DbTable table = helper.Select(ProtectedStrings.Get(141), ProtectedStrings.Get(142) + (isPublic ? ProtectedStrings.Get(143) : SqlEscape(userId) + ProtectedStrings.Get(144)) + ProtectedStrings.Get(145) + contactId + ProtectedStrings.Get(146), null, null, ProtectedStrings.Get(147));
                if (table.Rows.Count > 0)
                    return table.Rows[0].GetValue<ContactData>();
                return null;
            }
            finally
            {
                helper.Dispose();
            }
        }
    }
}
