/*
 * Checks the request signer against the test server URL. A signed URL yields a Unix-seconds
 * timestamp, the UID, and an Authorization header carrying the ID and a Base64 HMAC-SHA1 over the
 * path with its query, the timestamp and the UID. Null or empty IDs fall back to defaults. The
 * nested subclass exposes the inherited UnHexlify of ASK, so the expected digest uses the same key
 * bytes as the signer.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using IxroVex.Utils;
using Xunit;

namespace IxroVex.Tests
{
    public class RequestSigningTests
    {
        [Fact]
        public void SignedRequestCarriesTimestampUidAndHmacOfPathTimestampAndUid()
        {
            var headers = new TormeraViewsSignature("http://127.0.0.1:8080/api/radio/browse?q=rock&page=2", "myid", "uid7").GetAuthentificationHeader();
            string ts = headers["X-AID-Timestamp"];
            Assert.Equal("uid7", headers["X-AID-UID"]);
            Assert.True(Math.Abs(long.Parse(ts) - DateTimeOffset.UtcNow.ToUnixTimeSeconds()) < 5);
            // the placeholder secret holds no hex digit but 'a','e','f' ... mapped by the code's own rule
            byte[] key = new TestableSignature().KeyBytes();
            // The signed text drops scheme, host and port and joins the path and query, the
            // timestamp and the UID with no separators.
            string expected = Convert.ToBase64String(new HMACSHA1(key).ComputeHash(Encoding.UTF8.GetBytes("/api/radio/browse?q=rock&page=2" + ts + "uid7")));
            Assert.Equal("AAI myid:" + expected, headers["Authorization"]);
        }

        [Fact]
        public void EmptyIdsFallBackToDefaults()
        {
            var headers = new TormeraViewsSignature("http://127.0.0.1/x", null, "").GetAuthentificationHeader();
            Assert.StartsWith("AAI YOUR_API_ID:", headers["Authorization"]);
            Assert.Equal("YOUR_DEFAULT_UID", headers["X-AID-UID"]);
        }

        class TestableSignature : TormeraViewsSignature
        {
            public TestableSignature() : base("http://127.0.0.1/", "a", "b") { }
            public byte[] KeyBytes() => UnHexlify(ASK);
        }
    }
}
