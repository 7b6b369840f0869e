namespace ExpressOA.Business
{
    /// <summary>
    /// 联系人组（表 contact_group、contact）
    /// </summary>
    public class doContactGroup : doBase
    {
    }
}
