/*
 * Round-trips a text and a file through Encryption and checks that TryDecrypt refuses input that
 * is not valid cipher text.
 */
using System.IO;
using Xunit;

namespace TALLENEX.GalveVo.Service.Common.Tests
{
    public class EncryptionTests
    {
        [Fact]
        public void TextRoundTripsAndBadCipherTextIsRefused()
        {
            // The text mixes a non-ASCII letter, quotes and enough length to fill several cipher
            // blocks.
            string plain = "Pässword; 'quoted' and a longer text that spans several AES blocks.";

            string cipher = Encryption.EncryptText(plain);

            Assert.NotEqual(plain, cipher);
            Assert.Equal(plain, Encryption.DecryptText(cipher));

            string output;
            // Input that is not base64 makes TryDecrypt return false and sets the output to null
            // instead of throwing.
            Assert.False(Encryption.TryDecrypt("not base64 !", out output));
            Assert.Null(output);
        }

        [Fact]
        public void FileRoundTrips()
        {
            // A fresh folder under the temp path keeps the three files apart from other runs and
            // is removed with its contents in finally.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            try
            {
                string plainPath = Path.Combine(folder, "plain.txt");
                string cipherPath = Path.Combine(folder, "plain.enc");
                string outPath = Path.Combine(folder, "plain.out");
                File.WriteAllText(plainPath, "id\tname\r\n1\tO'Brien\r\n");

                Encryption.EncryptFile(plainPath, cipherPath);
                Encryption.DecryptFile(cipherPath, outPath);

                Assert.NotEqual(File.ReadAllBytes(plainPath), File.ReadAllBytes(cipherPath));
                // The output is compared byte for byte, so tabs and CRLF line ends must survive
                // unchanged.
                Assert.Equal(File.ReadAllBytes(plainPath), File.ReadAllBytes(outPath));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
