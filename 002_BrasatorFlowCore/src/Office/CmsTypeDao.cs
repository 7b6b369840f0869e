/*
 * Reads and writes content type records through a DbHelper. Each method creates its own helper and
 * disposes it in a finally block, so it is released whether the call returns, returns early or
 * throws. Table names, filters and ordering come from ProtectedStrings, and ids are appended to
 * filter fragments as text. Query results map to CmsTypeData: the whole list through ToList and a
 * single record through GetValue.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using FlowCore.Core;
namespace Brasator.FlowCore.Office
{
    public class CmsTypeDao
    {
        public static List<CmsTypeData> GetAll()
        {
            DbHelper helper = DbHelper.Create();
            try
            {
                DbTable table = helper.Select(ProtectedStrings.Get(48), ProtectedStrings.Get(49), null, null, ProtectedStrings.Get(50));
                return table.Rows.ToList<CmsTypeData>();
            }
            finally
            {
                helper.Dispose();
            }
        }

        public static void Insert(CmsTypeData data)
        {
            DbHelper helper = DbHelper.Create();

            try
            {
                helper.Insert(ProtectedStrings.Get(51), data);
            }
            finally
            {
                helper.Dispose();
            }
        }

        public static void Update(CmsTypeData data)
        {
            DbHelper helper = DbHelper.Create();

            try
            {
                // The filter is built from data.TypeId, so the object passed in must carry the id
                // of an existing row; a TypeId left at 0 yields a filter ending in 0.
                helper.Update(ProtectedStrings.Get(52), data, ProtectedStrings.Get(53) + data.TypeId.ToString());
            }
            finally
            {
                helper.Dispose();
            }
        }

        public static void Delete(int typeId)
        {
            DbHelper helper = DbHelper.Create();

            try
            {
                string where = ProtectedStrings.Get(54) + typeId.ToString() + ProtectedStrings.Get(55) + ProtectedStrings.Get(56);
                helper.Delete(ProtectedStrings.Get(57), where);
            }
            finally
            {
                helper.Dispose();
            }
        }

        public static string TotalNumber(string typeCode, int dataTypeId)
        {
            DbHelper helper = DbHelper.Create();
            try
            {
                DbTable table = helper.Select("*", ProtectedStrings.Get(58) + dataTypeId.ToString(), null, null, ProtectedStrings.Get(59));
                // Only the first row is read; when there is no row the method returns the fixed
                // string at index 61 instead of null.
                if (table.Rows.Count > 0)
                    return table.Rows[0].GetValue(ProtectedStrings.Get(60), typeCode);
                return ProtectedStrings.Get(61);
            }
            finally
            {
                helper.Dispose();
            }
        }

        public static CmsTypeData Get(int typeId)
        {
            DbHelper helper = DbHelper.Create();
            try
            {
                DbTable table = helper.Select(ProtectedStrings.Get(62), ProtectedStrings.Get(63) + typeId.ToString());
                // Returns null when no row matches, so callers must check before using the result.
                if (table.Rows.Count > 0)
                    return table.Rows[0].GetValue<CmsTypeData>();
                return null;
            }
            finally
            {
                helper.Dispose();
            }
        }

        public static string GetTypeName(string typeId)
        {
            DbHelper helper = DbHelper.Create();

            try
            {
                int id;
                // Parsing uses NumberStyles.Integer and the invariant culture, so " 12 " or "-3"
                // parse. Null, empty, "1.5" or "abc" return String.Empty without running a query,
                // and the helper is still disposed by the finally block.
                if (!int.TryParse(typeId, NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                    return String.Empty;
                return helper.SelectValue(ProtectedStrings.Get(64), ProtectedStrings.Get(65) + id.ToString(CultureInfo.InvariantCulture), String.Empty);
            }
            finally
            {
                helper.Dispose();
            }
        }
    }
}
