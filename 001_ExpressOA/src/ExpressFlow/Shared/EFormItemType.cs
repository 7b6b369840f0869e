namespace ExpressFlow.Shared
{
    /// <summary>
    /// 表单控件的类型（表单模型中控件的 data-type 属性：image、signature、geosignature、geotagging；其余为 Text）
    /// </summary>
    public static class EFormItemType
    {
        /// <summary>
        /// 一般控件（文字、选项等）或没有该控件
        /// </summary>
        public const int Text = 0;

        /// <summary>
        /// 图片（上传的图片）
        /// </summary>
        public const int Image = 1;

        /// <summary>
        /// 电子签章
        /// </summary>
        public const int Signature = 2;

        /// <summary>
        /// 带位置的电子签章
        /// </summary>
        public const int GeoSignature = 3;

        /// <summary>
        /// 位置标记
        /// </summary>
        public const int GeoTagging = 4;
    }
}
