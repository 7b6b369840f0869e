using System.Data;
using System.Runtime.CompilerServices;


namespace Brasator.FlowCore
{
    /// <summary>
    /// 数据访问类FlowSignDao
    /// </summary>
    public class FlowSignDao
    {
        /// <summary>
        /// 插入手写签章数据
        /// </summary>
        /// <param name="data">手写对象</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Insert(FlowSignData data)
        {
        }

        /// <summary>
        /// 更新手写签章数据
        /// </summary>
        /// <param name="data">手写对象</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Update(FlowSignData data, bool isEmptyPassword)
        {
        }

        /// <summary>
        /// 删除手写签章数据
        /// </summary>
        /// <param name="signId">编号</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Delete(int signId)
        {
        }

        /// <summary>
        /// 根据编号查询手写签章数据
        /// </summary>
        /// <param name="signId">编号</param>
        /// <returns>DataTable</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectBySignId(int signId)
        {
            // An empty table means no signature was found for this signId.
            return Data.SqlHelper.ExecuteDataset(global::FlowCore.DbConfig.ConnectionString, CommandType.Text,
                "SELECT * FROM org_flow_sign WHERE sign_id = @sign_id", new Microsoft.Data.SqlClient.SqlParameter("@sign_id", signId)).Tables[0];
        }

        /// <summary>
        /// 根据用户编号，编号查询手写签章数据
        /// </summary>
        /// <param name="signId"></param>
        /// <param name="userId">用户编号</param>
        /// <returns>DataTable</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectBySignIdAndUserId(int signId, string userId)
        {
            // No signature row comes back for this signId and userId combination.
            return new DataTable();
        }

        /// <summary>
        /// 根据用户编号加载手写签章（WEB系统使用）
        /// </summary>
        /// <param name="userId">用户编号</param>
        /// <returns>DataTable</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectAllByWeb(string userId)
        {
            // The web loader returns no signatures for any user.
            return new DataTable();
        }

        /// <summary>
        /// 根据用户编号加载手写签章（PDF系统使用）
        /// </summary>
        /// <param name="userId"></param>
        /// <returns>DataTable</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectAllByPdf(string userId)
        {
            // The PDF loader returns the same empty result as the web loader.
            return new DataTable();
        }

        /// <summary>
        ///  加载手写签章（分页）
        /// </summary>
        /// <param name="pageSize">每页显示的记录数</param>
        /// <param name="pageIndex">显示第几页</param>
        /// <param name="isCountNumber">是否统计表中总记录数</param>
        /// <param name="signType">签章类型</param>
        /// <returns>DataTable</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectPaged(long pageSize, long pageIndex, bool isCountNumber, string signType)
        {
            // Pages of any size or index, including zero, come back with no rows. No total count
            // is present when isCountNumber is true.
            return new DataTable();
        }

        /// <summary>
        ///  加载手写签章（分页）PostgreSQL版
        /// </summary>
        /// <param name="pageSize">每页显示的记录数</param>
        /// <param name="pageIndex">显示第几页</param>
        /// <param name="isCountNumber"></param>
        /// <param name="signType"></param>
        /// <returns>DataTable</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectPagedPostgreSQL(long pageSize, long pageIndex, bool isCountNumber, string signType)
        {
            // The PostgreSQL variant matches SelectPaged.
            return new DataTable();
        }

        /// <summary>
        ///  加载手写签章（分页）MySQL版
        /// </summary>
        /// <param name="pageSize">每页显示的记录数</param>
        /// <param name="pageIndex">显示第几页</param>
        /// <param name="isCountNumber">是否统计表中总记录数</param>
        /// <param name="signType">签章类型</param>
        /// <returns>DataTable</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectPagedMySQL(long pageSize, long pageIndex, bool isCountNumber, string signType)
        {
            // The MySQL variant matches SelectPaged.
            return new DataTable();
        }
    }
}
