/*
 * Maps home-control records between the EBase.Dao.Org.SysHomeControlDao layer and
 * SysHomeControlData objects. Reads get a DataTable from that layer and turn each row into a new
 * object through the shared Fill method, while writes and deletes hand their argument straight
 * through and return nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Brasator.FlowCore.Data
{
    public class SysHomeControlDao
    {
        public static List<SysHomeControlData> GetAll()
        {
            DataTable dt = EBase.Dao.Org.SysHomeControlDao.GetAll();
            List<SysHomeControlData> list = new List<SysHomeControlData>();
            // An empty table yields an empty list, not null.
            foreach (DataRow dr in dt.Rows)
            {
                SysHomeControlData data = new SysHomeControlData();
                Fill(data, dr);
                list.Add(data);
            }
            return list;
        }

        public static void Insert(SysHomeControlData data)
        {
            EBase.Dao.Org.SysHomeControlDao.Insert(data);
        }

        public static void Update(SysHomeControlData data)
        {
            EBase.Dao.Org.SysHomeControlDao.Update(data);
        }

        public static void BuiltInUpdate(SysHomeControlData data)
        {
            EBase.Dao.Org.SysHomeControlDao.BuiltInUpdate(data);
        }

        public static void Delete(int controlId)
        {
            EBase.Dao.Org.SysHomeControlDao.Delete(controlId);
        }

        public static SysHomeControlData Get(int controlId)
        {
            DataTable dt = EBase.Dao.Org.SysHomeControlDao.Get(controlId);
            // When no row matches, a plain Exception with no message is thrown. If several rows
            // come back, only the first is used.
            if (dt.Rows.Count == 0) throw new Exception();
            SysHomeControlData data = new SysHomeControlData();
            Fill(data, dt.Rows[0]);
            return data;
        }

        /// <summary>
        /// Every listed column must be present or the indexer throws. A DB null becomes an empty
        /// string in the string properties, while control_id, sortable and is_display throw on null
        /// because Convert cannot turn DBNull into int or bool.
        /// </summary>
        private static void Fill(SysHomeControlData data, DataRow dr)
        {
            data.ControlId = Convert.ToInt32(dr["control_id"]);
            data.ControlNo = Convert.ToString(dr["control_no"]);
            data.ControlName = Convert.ToString(dr["control_name"]);
            data.ControlPos = Convert.ToString(dr["control_pos"]);
            data.ControlPath = Convert.ToString(dr["control_path"]);
            data.ControlHtmlCode = Convert.ToString(dr["control_html_code"]);
            data.CallStoredProcedure = Convert.ToString(dr["call_stored_procedure"]);
            data.ByFuncCode = Convert.ToString(dr["by_func_code"]);
            data.ByUserId = Convert.ToString(dr["by_user_id"]);
            data.Sortable = Convert.ToInt32(dr["sortable"]);
            data.IsDisplay = Convert.ToBoolean(dr["is_display"]);
            data.ByUserName = Convert.ToString(dr["by_user_name"]);
        }
    }
}
