/*
 * Exercises DownloadTask against a loopback HTTP server that serves one fixed payload, and against
 * a local file for the signature path. A successful download must match the saved bytes, the size
 * and the MD5 hash. The failure rows give a wrong hash or an unserved path, and an unsigned file
 * checked for its signature must be refused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Torritix.CommandUpdate.Download;
using Torritix.CommandUpdate.Utilities;
using Xunit;

namespace Torritix.CommandUpdate.Tests.Catalog
{
    [Collection(Foundation.GlobalSettingsCollection.Name)]
    public class DownloadTaskTests
    {
        /// <summary>
        /// The 23-character prefix plus 70,000 filler bytes gives a 70,023-byte payload.
        /// </summary>
        private static readonly byte[] Package = Encoding.ASCII.GetBytes("update package payload " + new string('x', 70000));

        private static string Md5(byte[] data)
        {
            using (MD5 md5 = MD5.Create())
            {
                // The hash is written as uppercase hex, two characters per byte, so the 16-byte
                // digest becomes the 32-character string the token carries.
                return string.Concat(md5.ComputeHash(data).Select(b => b.ToString("X2")));
            }
        }

        [Fact]
        public void Download_FetchesFileOverHttpIntoFolder_ChecksSizeAndHash()
        {
            using (LoopbackServer server = new LoopbackServer(new Dictionary<string, byte[]> { { "drivers/AUD01.exe", Package } }))
            {
                string folder = TestFiles.NewFolder();
                Token token = new Token<string>("AUD01", server.BaseUrl + "drivers/AUD01.exe", folder, Package.Length, Md5(Package));

                new DownloadTask().Download(token);

                Assert.Equal(Result.Success, token.Result);
                Assert.Equal(Path.Combine(folder, "AUD01.exe"), token.DestinationPath);
                Assert.Equal(Package, File.ReadAllBytes(token.DestinationPath));
                Assert.Equal(Package.Length, token.BytesDownloaded);
                Assert.Equal(Package.Length, new DownloadTask().TryGetSize(server.BaseUrl + "drivers/AUD01.exe", ProtocolPolicy.Setting));
            }
        }

        [Theory]
        [InlineData("drivers/AUD01.exe", "0123456789abcdef0123456789abcdef", FailureCode.DownloadFileMD5Mismatch)]
        [InlineData("drivers/missing.exe", "", FailureCode.UnknownError)]
        public void Download_ReportsFailure(string path, string md5, int failureCode)
        {
            using (LoopbackServer server = new LoopbackServer(new Dictionary<string, byte[]> { { "drivers/AUD01.exe", Package } }))
            {
                string target = Path.Combine(TestFiles.NewFolder(), "AUD01.exe");
                // The first row's hash is well formed but is not the payload's, which gives the
                // MD5 mismatch code. The second row's path is not served, which the task reports
                // as UnknownError.
                Token token = new Token<string>("AUD01", server.BaseUrl + path, target, 0, md5);

                new DownloadTask().Download(token);

                Assert.NotEqual(Result.Success, token.Result);
                Assert.Equal(failureCode, token.FailureCode);
                Assert.False(string.IsNullOrEmpty(token.Message));
            }
        }

        [Fact]
        public void Download_WithSignatureCheck_RefusesUnsignedFile()
        {
            string folder = TestFiles.NewFolder();
            string source = Path.Combine(folder, "unsigned.exe");
            File.WriteAllBytes(source, Package);
            // The Secure.Verify assertion below confirms that the file itself fails verification,
            // so the expected code comes from the signature check and not from the copy.
            Token token = new Token<string>("X", source, Path.Combine(folder, "copy", "unsigned.exe"), new ProtocolPolicy(Protocol.SMB, 0), new Secure(true));

            new DownloadTask().Download(token);

            Assert.False(new Secure(true).Verify(source));
            Assert.Equal(FailureCode.DownloadFileSignatureInvalid, token.FailureCode);
            Assert.NotEqual(Result.Success, token.Result);
        }
    }
}
