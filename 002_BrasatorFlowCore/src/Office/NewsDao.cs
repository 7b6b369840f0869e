using System;
using System.Data;
using System.Data.Common;
using Brasator.FlowCore.Data;
using Dapper;

namespace Brasator.FlowCore.Office
{
    /// <summary>
    /// 新闻公告数据访问类
    /// </summary>
    public class NewsDao
    {
        /// <summary>
        /// 查询首页公告
        /// </summary>
        public static DataTable Home(string userId) => null!;

        /// <summary>
        /// 修改首页公告图片
        /// </summary>
        public static void HomePicture(Int64 newsId, string homePicture){}

        /// <summary>
        /// 插入
        /// </summary>
        public static void Insert(NewsData data){}

        /// <summary>
        /// 修改
        /// </summary>
        public static void Update(NewsData data){}

        /// <summary>
        /// 删除
        /// </summary>
        public static void Delete(Int64 newsId){}

        /// <summary>
        /// 根据编号查询（返回DataTable）
        /// </summary>
        public static DataTable SelectByNewsId(Int64 newsId, string userId) => null!;

        /// <summary>
        /// 根据编号查询（管理员返回DataTable）
        /// </summary>
        public static DataTable ManagerSelectByNewsId(Int64 newsId) => null!;

        /// <summary>
        /// 查询（管理员分页）
        /// </summary>
        public static DataTable ManagerSelectPaged(Int64 pageSize, Int64 pageIndex, bool isCountNumber) => null!;

        /// <summary>
        /// 查询（管理员使用分页）
        /// </summary>
        public static DataTable ManagerSelectPagedPostgreSQL(Int64 pageSize, Int64 pageIndex, bool isCountNumber) => null!;

        /// <summary>
        /// 查询（管理员使用分页）
        /// </summary>
        public static DataTable ManagerSelectPagedMySQL(Int64 pageSize, Int64 pageIndex, bool isCountNumber) => null!;

        /// <summary>
        /// 查询（分页）
        /// </summary>
        public static DataTable SelectPaged(Int64 pageSize, Int64 pageIndex, bool isCountNumber, string userId) => null!;

        /// <summary>
        /// 查询（使用分页）
        /// </summary>
        public static DataTable SelectPagedPostgreSQL(Int64 pageSize, Int64 pageIndex, bool isCountNumber, string userId) => null!;

        /// <summary>
        /// 查询（使用分页）
        /// </summary>
        public static DataTable SelectPagedMySQL(Int64 pageSize, Int64 pageIndex, bool isCountNumber, string userId) => null!;
    }
}
