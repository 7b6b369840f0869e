using System.Web;

namespace Brasator.PrintService.Models
{
    /// <summary>
    /// Settings for converting one HTML page to PDF, also used as one item of a merged request.
    /// Unlike the Word model, PageSize defaults to null here. Landscape, hyperlinks, text and image
    /// splitting, repeated table headers and footers, bookmarks, table of contents and PDF/A-1A are
    /// all on by default. The margins start at zero. The metadata, header, footer, body and CSS
    /// strings stay null unless the caller sets them. Header and footer HTML each have a matching
    /// CSS field, and the body HTML pairs with HtmlCss.
    /// </summary>
    public class HtmlToPdfModel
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

        #region PDF文档页面设置

        /// <summary>
        /// 纸张大小
        /// </summary>
        public string PageSize { get; set; } = null;

        /// <summary>
        /// 纸张方向，是否为横版
        /// </summary>
        public bool Landscape { get; set; } = true;

        /// <summary>
        /// PDF中的链接是否生效
        /// </summary>
        public bool EnableHyperLink { get; set; } = true;

        /// <summary>
        /// PDF中的是否可对行分割
        /// </summary>
        public bool SplitTextLines { get; set; } = true;

        /// <summary>
        /// PDF中的是否可对图片分割
        /// </summary>
        public bool SplitImages { get; set; } = true;

        /// <summary>
        /// 是否进行表头重复处理
        /// </summary>
        public bool EnableRepeatTableHeader { get; set; } = true;

        /// <summary>
        /// 是否进行表尾重复处理
        /// </summary>
        public bool EnableRepeatTableFooter { get; set; } = true;  

        /// <summary>
        /// 是否启用PDF中的书签
        /// </summary>
        public bool EnableBookmarks { get; set; } = true;

        /// <summary>
        /// 是否启用PDF中的目录
        /// </summary>
        public bool EnableToc { get; set; } = true;

        /// <summary>
        /// 纸张上边距
        /// </summary>
        public float MarginTop { get; set; } = 0;

        /// <summary>
        /// 纸张左边距
        /// </summary>
        public float MarginLeft { get; set; } = 0;

        /// <summary>
        /// 纸张右边距
        /// </summary>
        public float MarginRight { get; set; } = 0;

        /// <summary>
        /// 纸张下边距
        /// </summary>
        public float MarginBottom { get; set; } = 0;
        #endregion PDF文档页面设置

        #region PDF文档的认值属性

        /// <summary>
        /// 单个HTML页面，页眉HTML 
        /// </summary>
        public string HtmlHeader { get; set; } = null;

        /// <summary>
        /// 单个HTML页面，页眉CSS 
        /// </summary>
        public string HtmlHeaderCss { get; set; } = null;

        /// <summary>
        /// 单个HTML页面，页脚HTML
        /// </summary>
        public string HtmlFooter { get; set; } = null;

        /// <summary>
        /// 单个HTML页面，页脚CSS 
        /// </summary>
        public string HtmlFooterCss { get; set; } = null;

        /// <summary>
        /// 单个HTML页面，页面内容HTML
        /// </summary>
        public string HtmlBody { get; set; } = null;

        /// <summary>
        /// 单个HTML页面，页面内容CSS
        /// </summary>
        public string HtmlCss { get; set; } = null;

        /// <summary>
        /// HTML页面中页码占位符初始值，配合PageNumberTemplate使用
        /// 文本：第{0}页 共{1}页 ;转换成第1页 共{seed}页
        /// theStartpage: 代表合并后{0}的值；pageCount：代表合并后{1}的值
        /// INITIAL PAGE NUMBER FOR THIS DOCUMENT. E.G. WHEN MERGING MULTIPLE DOCUMENTS, ONE AFTER ANOTHER, YOU 
        /// CAN RESTART PAGE NUMBERING AT SOME VALUE
        /// </summary>
        public int PageNumberSeed { get; set; } = 0;

        /// <summary>
        /// HTML页面中页码占位符初始值，配合PageNumberTemplate使用
        /// TOTAL PAGE COUNT TO BE ADDED TO THIS DOCUMENT. E.G. WHEN MERGING MULTIPLE DOCUMENTS, ONE AFTER ANOTHER, 
        /// YOU CAN KEEP ADDING TO THIS VALUE TO HAVE CORRECT PAGE COUNT AS YOU MERGE DOCUMENTS TO FIRST ONE
        /// </summary>
        public int PageCountSeed { get; set; } = 0;

        /// <summary>
        /// 模板字符串用于描述在PDF上，页面中page number和page count的组织显示形式及占位符{pageNumber}和{pageCount}
        /// 占位符{pageNumber}和{pageCount}说明：
        /// 说明在Js中定义的占位符{seed}和{total}其中封装后，变成.Net C#函数中变量seed和total的Interpolated Strings,int的默认初始值为0 
        /// </summary>
        public string PageNumberTemplate { get; set; } = null;

        /// <summary>
        /// 页码位置: 页眉header;页脚footer,默认body
        /// </summary>
        public string PageNumberPosition { get; set; } = null;

        /// <summary>
        /// PDF中的文档语言设定
        /// ConvertPDFSettingOption类的 PDFLanguage是一个字段，只用于PDFMerge操作的合并文档设定语言类型，意义不大
        /// ExpandOA中PDF的语言设置： casi,En,De,FR,it,po,es,... 
        /// </summary>
        public string PdfDocumentLanguage { get; set; } = null;

        /// <summary>
        /// 设置生成文档中的字体
        /// 说明：ConvertPDFSettingOption 设置转换过程中的字体需修改Config.xml文件中的<SystemFonts>节点，
        /// 将相应的字体路径加入C:\Windows\Fonts 目录
        /// </summary>
        public string PdfDocumentFont { get; set; } = null;

        /// <summary>
        /// 是否生成符合Pdf/A-1A级标准的Pdf
        /// </summary>
        public bool PdfConformancePdf_A1A { get; set; } = true;
        #endregion PDF文档的认值属性
    }
}
