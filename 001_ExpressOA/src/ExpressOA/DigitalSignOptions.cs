namespace ExpressOA
{
    /// <summary>
    /// 归档签名设置（appsettings.json 的 DigitalSign 节）
    /// </summary>
    public class DigitalSignOptions
    {
        /// <summary>
        /// true：归档时只更新签名证书（digital.DigitalSignRelease），不附合同页、不签名；false：附合同页并以 Files/Sign.pfx 签名
        /// </summary>
        public bool Renew { get; set; } = true;

        /// <summary>
        /// 合同页 PDF（相对于程序目录）
        /// </summary>
        public string LocalContractFile { get; set; } = "Files/contract.pdf";
    }
}
