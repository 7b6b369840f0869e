using System.Collections.Generic;
using System.Web;

namespace Brasator.PrintService.Models
{
    /// <summary>
    /// Request for merging several HTML pages into one PDF. The metadata fields here describe the
    /// merged document as a whole, while each item in MultiHtmlToPdfList carries its own page
    /// settings. When IsPageNumberMerge is true, which is the default, numbering runs across all
    /// pages. This only works if every item follows the page number template convention and has
    /// nonzero PageNumberSeed and PageCountSeed values. PDF/A-1A output is also on by default. The
    /// list has no initializer, so it stays null unless the caller supplies it.
    /// </summary>
    public class MultiHtmlToPdfModel
    {
        #region PDF文档基本属性信息

        /// <summary>
        /// HTML或字符串数组生成的目标PDF文件保存于服务器的路径,包含文件名
        /// 例如：./printfile/html1/convertedFile.pdf
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 生成PDF文档中的标题
        /// </summary>
        public string InformationTitle { get; set; } = null;

        /// <summary>
        /// 生成PDF文档中的作者
        /// </summary>
        public string InformationAuthor { get; set; } = null;

        /// <summary>
        /// 生成PDF文档中的科目
        /// </summary>
        public string InformationSubject { get; set; } = null;

        /// <summary>
        /// 生成PDF文档中的关键词
        /// </summary>
        public string InformationKeywords { get; set; } = null;

        /// <summary>
        /// 生成PDF文档中的创建者
        /// </summary>
        public string InformationCreator { get; set; } = null;

        /// <summary>
        /// 生成PDF文档中的生产者
        /// </summary>
        public string InformationProducer { get; set; } = null;

        #endregion PDF文档基本属性信息

        #region PDF文档多HTML处理

        /// <summary>
        /// 多HTML预览中，每个HTML对应的信息
        /// </summary>
        public List<HtmlToPdfModel> MultiHtmlToPdfList { get; set; }

        /// <summary>
        /// 是否进行PageNumber重新计算
        /// 将同组中所有页面的setting.pageNumberOption.Seed设置为第一个文档相同字段的值，并连续编排页码
        /// 前提条件：
        /// 1.同组的所有页面已按照swiftpdf中pageNumbertemplate进行约定处理,且PageNumberSeed,PageCountSeed值均不能为空
        /// 2.PageNumberSeed,PageCountSeed按照约定从1开始自动计算相应值
        /// </summary>
        public bool IsPageNumberMerge { get; set; } = true;

        /// <summary>
        /// 是否生成符合Pdf/A-1A级标准的Pdf
        /// 说明：ExpandOA的打印中，该属性由页面输入参数控制，如输入参数不进行特别设置，本值默认为True
        /// </summary>
        public bool PdfConformancePdf_A1A { get; set; } = true;

        #endregion PDF文档多HTML处理
    }
}
