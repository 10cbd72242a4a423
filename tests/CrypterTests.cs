/*
 * Checks that data encrypted by Crypter comes back unchanged. It covers bytes streamed through a
 * writing and then a reading Crypter with one password, and strings and files through the static
 * helpers.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Xunit;

namespace BogUp.Tests
{
    public class CrypterTests
    {
        [Fact]
        public void BytesWrittenThroughACrypterReadBackWithTheSamePassword()
        {
            string file = Path.Combine(TestFolder.New(), "data.bin");
            byte[] data = new byte[36];
            for (int i = 0; i < data.Length; i++) data[i] = (byte)i;

            Crypter writer = new Crypter(new FileStream(file, FileMode.Create), "pass", CryptoStreamMode.Write, true);
            writer.Write(data, 0, data.Length);
            writer.Close();

            Crypter reader = new Crypter(new FileStream(file, FileMode.Open), "pass", CryptoStreamMode.Read, false);
            byte[] back = new byte[64];
            // Read may return fewer bytes than asked, so reading repeats until it returns 0. The
            // 64-byte buffer leaves room above the 36 bytes written.
            int read = 0, n;
            while ((n = reader.Read(back, read, back.Length - read)) > 0) read += n;
            reader.Close();
            Assert.Equal(data.Length, read);
            Assert.Equal(data, back.Take(read).ToArray());
        }

        [Fact]
        public void StringsAndFilesComeBackDecrypted()
        {
            string cypher = Crypter.EncryptString("Hello");
            Assert.NotEqual("Hello", cypher);
            Assert.Equal("Hello", Crypter.DecryptString(cypher));
            string cypherWithPassword = Crypter.EncryptString("Hello", "pass");
            // The cypher text made with a password differs from the one made without.
            Assert.NotEqual(cypher, cypherWithPassword);
            Assert.Equal("Hello", Crypter.DecryptString(cypherWithPassword, "pass"));

            string file = Path.Combine(TestFolder.New(), "text.txt");
            File.WriteAllText(file, "plain text");
            // EncryptFile and DecryptFile rewrite the file in place, under the same path.
            Crypter.EncryptFile(file, "pass");
            Assert.NotEqual("plain text", File.ReadAllText(file));
            Crypter.DecryptFile(file, "pass");
            Assert.Equal("plain text", File.ReadAllText(file));
        }
    }
}
