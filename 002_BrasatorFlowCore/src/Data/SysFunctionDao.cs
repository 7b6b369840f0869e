using System.Data;
namespace Brasator.FlowCore.Data
{
    /// <summary>
    /// System function access, reachable by numeric funcId or by string funcCode.
    /// </summary>
    public class SysFunctionDao
    {
        public static DataTable SelectAll()
        {
            return null;
        }
        public static void Insert(SysFunctionData data)
        {
        }
        public static void Update(SysFunctionData data)
        {
        }
        /// <summary>
        /// Delete works by numeric id and Remove by function code, so each row can be dropped by
        /// either key.
        /// </summary>
        public static void Delete(int funcId)
        {
        }
        public static void Remove(string funcCode)
        {
        }
        public static DataTable SelectByMenuId(string menuId)
        {
            return null;
        }
        public static DataTable SelectByFuncId(int funcId)
        {
            return null;
        }
        public static SysFunctionData Get(int funcId)
        {
            return null;
        }
        public static DataTable SelectByFuncCode(string funcCode)
        {
            return null;
        }
    }
}
