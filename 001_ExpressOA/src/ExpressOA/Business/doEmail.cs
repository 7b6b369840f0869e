namespace ExpressOA.Business
{
    /// <summary>
    /// 邮件（表 email）
    /// </summary>
    public class doEmail : doBase
    {
    }
}
