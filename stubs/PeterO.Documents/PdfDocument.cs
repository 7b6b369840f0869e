// Stand-in for the PeterO.Documents PDF library, which no package registry serves. It is not that library:
// it gives the members the PDF merge and split controllers call, written over PDFsharp (MIT).
// Compiled into the web project (ExpressOA.csproj includes stubs/PeterO.Documents/*.cs).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Pdf.IO;

namespace PeterO.Documents
{
    /// <summary>
    /// 一个 PDF 文档：新建（空）或从流读入；可从另一文档插入页，写入流
    /// </summary>
    public class PdfDocument
    {
        private readonly PdfSharp.Pdf.PdfDocument document;

        /// <summary>
        /// 新建空文档
        /// </summary>
        public PdfDocument()
        {
            document = new PdfSharp.Pdf.PdfDocument();
        }

        private PdfDocument(PdfSharp.Pdf.PdfDocument document)
        {
            this.document = document;
        }

        /// <summary>
        /// 读入一个 PDF（其页可插入别的文档）
        /// </summary>
        public static PdfDocument Load(Stream stream)
        {
            return new PdfDocument(PdfReader.Open(stream, PdfDocumentOpenMode.Import));
        }

        /// <summary>
        /// 页数
        /// </summary>
        public int PageCount => document.PageCount;

        /// <summary>
        /// 把 source 的页（pageIndexes 为从 0 起的页序号，null 为全部页）依次插到第 index 页之前；index 为 -1 时加在末尾
        /// </summary>
        public void InsertPages(int index, PdfDocument source, IEnumerable<int> pageIndexes)
        {
            int position = index < 0 || index > document.PageCount ? document.PageCount : index;
            foreach (int pageIndex in (pageIndexes ?? Enumerable.Range(0, source.document.PageCount)).ToList())
            {
                document.InsertPage(position++, source.document.Pages[pageIndex]);
            }
        }

        /// <summary>
        /// 写入流（流不关闭）
        /// </summary>
        public void Save(Stream stream, PdfWriteOptions options)
        {
            document.Save(stream, false);
        }
    }

    /// <summary>
    /// 写入选项；PDFsharp 总是写出合规的 PDF、不用对象流，两项只被记下
    /// </summary>
    public class PdfWriteOptions
    {
        public bool StrictPdf { get; set; }

        public bool UseObjectStreams { get; set; }
    }
}
