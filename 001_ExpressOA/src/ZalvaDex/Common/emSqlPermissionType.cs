namespace ZalvaDex.Common
{
    /// <summary>
    /// 数据范围的权限类别
    /// </summary>
    public enum emSqlPermissionType
    {
        Type = 1
    }
}
