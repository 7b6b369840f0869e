/*
 * Merges PDFs by importing every page of each input, in list order, into a new document and saving
 * it to the output path.
 */
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace ExpressOA
{
    /// <summary>
    /// PDF 合并（PDFsharp）
    /// </summary>
    public static class SimPDF
    {
        /// <summary>
        /// 依次合并各文件的全部页面到输出文件（输入不存在或不是 PDF 时抛出异常）
        /// </summary>
        public static void MergePDFFilesNew(List<string> inputs, string output)
        {
            using PdfDocument merged = new PdfDocument();
            foreach (string input in inputs)
            {
                using PdfDocument source = PdfReader.Open(input, PdfDocumentOpenMode.Import);
                foreach (PdfPage page in source.Pages)
                {
                    merged.AddPage(page);
                }
            }
            // The output folder is created first, and an existing output file is overwritten.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(output)));
            merged.Save(output);
        }
    }
}
