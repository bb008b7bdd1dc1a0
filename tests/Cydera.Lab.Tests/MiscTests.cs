/*
 * Round-trip tests for ADES and ZipHelper. The archive test packs a temporary folder to an archive
 * file and the same files to a byte array, unpacks each into its own folder, compares every file
 * byte for byte, then removes the temporary tree.
 */
using System.IO;
using System.Linq;
using System.Text;
using Cydera.Lab.Misc;
using Xunit;

namespace Cydera.Lab.Tests
{
    public class MiscTests
    {
        [Fact]
        public void AdesRoundTripsTextAndEmpty()
        {
            string text = "符号库 Symbol-42";
            string cipher = ADES.Encrypt(text);
            Assert.NotEqual(text, cipher);
            Assert.Equal(text, ADES.Decrypt(cipher));
            // Empty input decrypts to an empty string rather than failing.
            Assert.Equal("", ADES.Decrypt(""));
            // 密钥取自配置(App.config的ADESKey), 不再是源码里的默认密钥: 默认密钥下"C-1"加密为"jlaCIxZKyh0="
            Assert.NotEqual("jlaCIxZKyh0=", ADES.Encrypt("C-1"));
        }

        [Fact]
        public void ZipPacksFolderAndFilesAndUnpacksThem()
        {
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string source = Directory.CreateDirectory(Path.Combine(root, "src")).FullName;
            File.WriteAllText(Path.Combine(source, "a.txt"), "甲乙丙");
            // 5000 bytes of i*7 cut to a byte give non-text content beside the UTF-8 file.
            File.WriteAllBytes(Path.Combine(source, "b.bin"), Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray());
            string archive = Path.Combine(root, "pack.gz");

            ZipHelper.Compress(source, archive);
            // One target ends with a directory separator and the other does not, so both path
            // forms are exercised.
            string fromFile = Directory.CreateDirectory(Path.Combine(root, "out1")).FullName + Path.DirectorySeparatorChar;
            ZipHelper.DeCompress(archive, fromFile);

            // This overload returns the archive in memory instead of writing a file.
            byte[] packed = ZipHelper.Compress(Directory.GetFiles(source));
            string fromBytes = Directory.CreateDirectory(Path.Combine(root, "out2")).FullName;
            ZipHelper.DeCompress(new MemoryStream(packed), fromBytes);

            foreach (string dir in new[] { fromFile, fromBytes })
            {
                // Exactly two files per target shows the folder unpacks flat, with the original
                // names kept.
                Assert.Equal(2, Directory.GetFiles(dir).Length);
                foreach (string file in Directory.GetFiles(source))
                    Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(dir, Path.GetFileName(file))));
            }
            Directory.Delete(root, true);
        }

        [Fact]
        public void GZipRoundTripsStringsAndBytes()
        {
            string text = string.Concat(Enumerable.Repeat("压缩文本 text ", 50));
            Assert.Equal(text, ZipHelper.GZipDecompressString(ZipHelper.GZipCompressString(text)));
            // Empty input compresses to empty, and null decompresses to empty.
            Assert.Equal("", ZipHelper.GZipCompressString(""));
            Assert.Equal("", ZipHelper.GZipDecompressString(null));
            byte[] raw = Encoding.UTF8.GetBytes(text);
            Assert.Equal(raw, ZipHelper.Decompress(ZipHelper.Compress(raw)));
        }
    }
}
