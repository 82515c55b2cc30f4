/*
 * Checks that Hash.ComputeHash gives one digest for a string, its UTF-8 bytes and a stream of
 * those bytes, and that null input of each kind hashes like empty input.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace TALLENEX.GalveVo.Service.Common.Tests
{
    public class HashTests
    {
        /// <summary>
        /// The digest of "abc" as the text ToString and Sha256Encrypt return: uppercase hex pairs
        /// joined by hyphens.
        /// </summary>
        private const string Sha256OfAbc = "BA-78-16-BF-8F-01-CF-EA-41-41-40-DE-5D-AE-22-23-B0-03-61-A3-96-17-7A-9C-B4-10-FF-61-F2-00-15-AD";

        [Fact]
        public void StringBytesAndStreamGiveTheSameDigest()
        {
            byte[] bytes = Encoding.UTF8.GetBytes("abc");

            Hash fromString = Hash.ComputeHash<SHA256Managed>("abc");

            Assert.Equal(Sha256OfAbc, fromString.ToString());
            Assert.Equal(Sha256OfAbc, Hash.Sha256Encrypt("abc"));
            // Equals compares the digests, so the same bytes match whether they come from an array
            // or a stream.
            Assert.True(fromString.Equals(Hash.ComputeHash<SHA256Managed>(bytes)));
            Assert.True(fromString.Equals(Hash.ComputeHash<SHA256Managed>(new MemoryStream(bytes))));
            Assert.False(fromString.Equals(Hash.ComputeHash<SHA256Managed>("abd")));
        }

        [Fact]
        public void NullMessageHashesAsEmpty()
        {
            Hash empty = Hash.ComputeHash<SHA256Managed>(new byte[0]);

            // Each null is cast so the call picks the string, byte array or stream overload.
            Assert.True(empty.Equals(Hash.ComputeHash<SHA256Managed>((string)null)));
            Assert.True(empty.Equals(Hash.ComputeHash<SHA256Managed>((byte[])null)));
            Assert.True(empty.Equals(Hash.ComputeHash<SHA256Managed>((Stream)null)));
        }
    }
}
