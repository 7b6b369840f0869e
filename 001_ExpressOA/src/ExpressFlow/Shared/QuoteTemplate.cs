/*
 * Merges a signature into a form in two ways. QuoteTemplate puts an image tag for the signature in
 * place of the signed control's tag in the form model, while OutputProcess returns only that image
 * tag as the body. Both return the same JSON signature record, stamped with the current local
 * time.
 */
using System.Net;
using Brasator.FlowCore;
using ExpressFlow.Data;
using ExpressOA;
using ExpressOA.Code;

namespace ExpressFlow.Shared
{
    /// <summary>
    /// 签章并入有正文模板（表单模型）的表单
    /// </summary>
    public static class QuoteTemplate
    {
        /// <summary>
        /// 签章信息（JSON：item_id、download_url、preview_image、sign_time）；body 为正文模板中该控件换成签章图片后的正文
        /// </summary>
        public static string MergeExtendedData(WFManager wfManager, long flowId, string itemId, string extendedItemData, string downloadUrl, string previewImagePath, out string body)
        {
            // Only the first form bound to the flow is used, and indexing it requires the flow to
            // have at least one form.
            FlowFormData form = FlowFormItems.FormsOfFlow((int)flowId)[0];
            string strTemplate = FormDesign.GetItemFromRecord(form, AppConst.EXPRESSFORM_BODY);
            string strTag = FormDesign.GetItemTag(form, itemId);
            // Replace substitutes every occurrence of the exact tag text. When no control has that
            // name, the template is returned unchanged.
            body = strTag == null ? strTemplate : strTemplate.Replace(strTag, OutputProcess.SignImageTag(downloadUrl));
            return OutputProcess.SignInfo(itemId, downloadUrl, previewImagePath);
        }
    }

    /// <summary>
    /// 签章并入一般表单
    /// </summary>
    public static class OutputProcess
    {
        /// <summary>
        /// 签章信息（JSON：item_id、download_url、preview_image、sign_time）；body 为签章图片
        /// </summary>
        public static string MergeExtendedData(WFManager wfManager, long flowId, string itemId, string extendedItemData, string downloadUrl, string previewImagePath, out string body)
        {
            body = SignImageTag(downloadUrl);
            return SignInfo(itemId, downloadUrl, previewImagePath);
        }

        internal static string SignImageTag(string downloadUrl)
        {
            // The URL is HTML-encoded so that quotes or ampersands in it stay inside the src
            // attribute.
            return $"<img class=\"item-user-sign-mark\" src=\"{WebUtility.HtmlEncode(downloadUrl)}\" />";
        }

        internal static string SignInfo(string itemId, string downloadUrl, string previewImagePath)
        {
            // An anonymous object is serialized, so the JSON keys match AppSignData's property
            // names. sign_time is the server's local time, for example "2020-01-02 03:04:05".
            return AppDataHandler.ObjectToJson(new { item_id = itemId, download_url = downloadUrl, preview_image = previewImagePath, sign_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") });
        }
    }
}
