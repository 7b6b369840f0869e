using Brasator.FlowCore.Data;

namespace ExpressOA.Business
{
    /// <summary>
    /// 附件查询：页面拼好的 SQL 经 SqlHelper 执行
    /// </summary>
    public class doAttachment
    {
        public DataTable getDataTable(string strSql)
        {
            return SqlHelper.ExecuteDataset(Base.Common.InitConnectString(), CommandType.Text, strSql).Tables[0];
        }
    }
}
