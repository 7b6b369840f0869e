namespace GMF.DAO
{
    /// <summary>
    /// 表单菜单的数据访问；菜单列表由 ZalvaDex.CommonLocalizationService.GetMyFormsMnuList 取得
    /// </summary>
    public class FormDao
    {
    }
}
