/*
 * Builds a submitted electronic signature from posted form fields. The image text is decoded from
 * a data URL or plain Base64, and the bytes are then hashed with SHA-256 and SM3 so both digests
 * travel with them. ImageOf uses the same decoder for stored signatures that come back either as
 * raw bytes or as text.
 */
using System.Security.Cryptography;
using ExpressOA.Pages.users;

namespace ExpressFlow.Shared.Objects
{
    /// <summary>
    /// 签章板提交的电子签章：表单字段 esign_data 为签章图片（data URL 或 Base64），esign_addition 为附加信息
    /// </summary>
    public class ESignDTO : IESignDTO
    {
        public byte[] ImageData { get; private set; }

        public string Addition { get; private set; }

        public string DisplayName { get; set; }

        public string ShaHash { get; private set; }

        public string SM3Hash { get; private set; }

        public LoginUser Signer { get; private set; }

        /// <summary>
        /// 提交的签章；没有 esign_data 或不能解码时为 null
        /// </summary>
        public static ESignDTO FromForm(IFormCollection form, LoginUser signer)
        {
            // A missing esign_data field means no signature was submitted, so null is returned
            // instead of an empty object.
            if (form == null || !form.ContainsKey("esign_data"))
            {
                return null;
            }
            byte[] arrImage = DecodeImage(form["esign_data"].ToString());
            // Undecodable image text also gives null. An absent esign_addition reads as an empty
            // string.
            return arrImage == null ? null : new ESignDTO
            {
                ImageData = arrImage,
                Addition = form["esign_addition"].ToString(),
                ShaHash = Convert.ToHexStringLower(SHA256.HashData(arrImage)),
                SM3Hash = Sm3Hex(arrImage),
                Signer = signer
            };
        }

        /// <summary>
        /// 签章图片的字节：data URL（data:image/png;base64,...）或 Base64；不能解码时为 null
        /// </summary>
        public static byte[] DecodeImage(string strData)
        {
            string strBase64 = strData ?? string.Empty;
            // Only text that starts with "data:" and has a comma is cut after the first comma, so
            // "data:image/png;base64,iVBOR" keeps "iVBOR". Plain Base64 passes through unchanged.
            int intComma = strBase64.IndexOf(',');
            if (strBase64.StartsWith("data:", StringComparison.OrdinalIgnoreCase) && intComma > 0)
            {
                strBase64 = strBase64[(intComma + 1)..];
            }
            try
            {
                // Surrounding whitespace is trimmed before decoding. Invalid Base64 becomes null,
                // but null or empty input decodes to an empty array, not null.
                return Convert.FromBase64String(strBase64.Trim());
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// 签章表中的签章图片：bytea 为字节，文字为 data URL 或 Base64；没有时为 null
        /// </summary>
        public static byte[] ImageOf(object signData)
        {
            // Any other type, including null, gives null.
            return signData is byte[] arrData ? arrData : signData is string strData ? DecodeImage(strData) : null;
        }

        /// <summary>
        /// SM3（十六进制）
        /// </summary>
        public static string Sm3Hex(byte[] arrData)
        {
            // SM3 produces a 32-byte digest, so the buffer sized from GetDigestSize yields a
            // 64-character lowercase hex string.
            Org.BouncyCastle.Crypto.Digests.SM3Digest sm3 = new Org.BouncyCastle.Crypto.Digests.SM3Digest();
            byte[] arrHash = new byte[sm3.GetDigestSize()];
            sm3.BlockUpdate(arrData, 0, arrData.Length);
            sm3.DoFinal(arrHash, 0);
            return Convert.ToHexStringLower(arrHash);
        }
    }
}
