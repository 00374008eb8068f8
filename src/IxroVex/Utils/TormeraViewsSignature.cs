/*
 * Builds request authentication headers. The constructor fixes the request's path and query, a
 * Unix timestamp, and the AAI and A10_UID values. GetAuthentificationHeader returns the timestamp,
 * A10_UID and an Authorization value. That value's signature is an HMAC-SHA1 over path+query,
 * timestamp and A10_UID, keyed by the hex-decoded ASK and Base64-encoded. A separate static helper
 * builds a basic-auth value.
 */
using System;
using System.Text;
using System.Net;
using System.Security.Cryptography;


namespace IxroVex.Utils
{
    public class TormeraViewsSignature
    {
        public string AAI { get; set; }

        public string A10_UID { get; set; }

        public string URI_to_sign { get; set; }

        protected string UnixTimestamp { get; set; }

        protected string ASK { get; set; }

        public TormeraViewsSignature(string urlRequest, string tormeraAPIId, string tormeraUID)
        {
            // Only path and query are signed, so scheme, host and port do not affect the
            // signature.
            URI_to_sign = new Uri(urlRequest).PathAndQuery;
            // Whole seconds since the Unix epoch in UTC, truncated to int. The value is fixed for
            // the lifetime of the instance, so every header built from it carries the same
            // timestamp.
            UnixTimestamp = ((int)(DateTime.Now.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
            ASK = "YOUR_API_SECRET_KEY_HEX";
            // Null or empty arguments fall back to the fixed values below.
            if (string.IsNullOrEmpty(tormeraAPIId))
            {
                AAI = "YOUR_API_ID";
            }
            else
            {
                AAI = tormeraAPIId;
            }
            if (string.IsNullOrEmpty(tormeraUID))
            {
                A10_UID = "YOUR_DEFAULT_UID";
            }
            else
            {
                A10_UID = tormeraUID;
            }
        }

        protected string GetStringToSign()
        {
            // Concatenated with no separators, in the order path+query, timestamp, A10_UID.
            return URI_to_sign + UnixTimestamp + A10_UID;
        }

        protected byte[] UnHexlify(string hexString)
        {
            // Each pair of characters becomes one byte, and an odd trailing character is ignored;
            // for example, "3f" gives 16*3+15 = 63.
            int bytesLength = hexString.Length/2;
            byte[] bytes = new byte[bytesLength];

            for(int i = 0 ; i<bytesLength; i++)
            {
                bytes[i] = Convert.ToByte(16 * GetHexaDigitFromChar(hexString[2 * i]) + GetHexaDigitFromChar(hexString[2 * i + 1]));
            }

            return bytes;
        }

        protected byte GetHexaDigitFromChar (char c)
        {
        
            // Only digits and lowercase a to f are recognised; any other character counts as 0.
            if(c >= '0' && c <= '9')
            {
                return Convert.ToByte(c - '0');
            }
            else if(c >= 'a' && c <= 'f')
            {
                return Convert.ToByte(c - 'a' + 10);
            }
            else
                return 0;
        }

        protected string GetSignature()
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes(GetStringToSign());
            var hashObject = new HMACSHA1(UnHexlify(ASK));
               
            string hash = Convert.ToBase64String(hashObject.ComputeHash(bytes));

            return hash;
        }

        protected string GetAuthorizationString()
        {
            // The result has the form "AAI <AAI>:<signature>".
            return "AAI " + AAI + ":" + GetSignature();
        }

        /// <summary>
        /// HTTP basic authentication value for an account: "Basic " + Base64(UTF-8 "user:password").
        /// </summary>
        public static string createAuthHeader(string username, string password)
        {
            // Null parts count as empty strings, so (null, "pw") encodes ":pw".
            string credentials = (username ?? string.Empty) + ":" + (password ?? string.Empty);
            return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials));
        }

        public WebHeaderCollection GetAuthentificationHeader(){
            WebHeaderCollection wc = new WebHeaderCollection();
            wc.Add("X-AID-Timestamp", UnixTimestamp);
            wc.Add("X-AID-UID", A10_UID);
            wc.Add("Authorization", GetAuthorizationString());

            return wc;
        }
    }
}
