using System;
using System.Data;
using System.Data.Common;
using Brasator.FlowCore.Data;
using Dapper;

namespace Brasator.FlowCore.Office
{
    /// <summary>
    /// 新闻评论数据访问类
    /// </summary>
    public class NewsCommentDao
    {
        /// <summary> 
        /// 插入
        /// </summary>
        public static void Insert(NewsCommentData data){}

        /// <summary> 
        /// 删除
        /// </summary>
        public static void Delete(Int64 commentId){}

        /// <summary>
        /// 根据编号查询（返回DataTable）
        /// </summary>
        public static DataTable SelectByNewsId(Int64 newsId) => null!;
    }
}
