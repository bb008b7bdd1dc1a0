/*
 * Bundles files into one gzip blob and unpacks them again. Each file's path and bytes go into a
 * list of SerializeFileInfo objects, the list is serialized with BinaryFormatter, and that payload
 * is gzipped to a file or returned as a byte array. Unpacking gunzips into memory, deserializes
 * the list through a custom binder and writes each entry's bytes into a directory. The directory
 * and file overloads build on the file-array overloads, and the path overload of DeCompress opens
 * a stream and hands it to the stream overload. Separate helpers gzip raw byte arrays, or turn
 * strings into Base64 text of their gzipped UTF-8 bytes and back.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections;

namespace Cydera.Lab.Misc
{
    /// <summary>
    /// All members are static and the class keeps no state, so calls are independent of each other.
    /// The output is a gzip stream around a BinaryFormatter payload, not a zip archive, so only
    /// DeCompress can unpack it.
    /// </summary>
    public class ZipHelper
    {
        #region 文件压缩/压缩文件夹

        /// <summary>
        /// 压缩文件夹(静态方法)
        /// </summary>
        /// <param name="dirPath">文件夹路径</param>
        /// <param name="fileName">压缩后文件名</param>
        public static void Compress(string dirPath, string fileName)
        {
            // Directory.GetFiles without a search option lists only the files directly in dirPath,
            // so subdirectories are not included.
            Compress(Directory.GetFiles(dirPath), fileName);
        }

        /// <summary>
        /// 压缩文件(静态方法)
        /// </summary>
        /// <param name="Files">文件路径</param>
        /// <param name="fileName">压缩后文件名</param>
        public static void Compress(string[] Files, string fileName)
        {
            //声明可序列化的List容器,将被序列化的数据
            ArrayList fileNamePool = new ArrayList();
            // Every file is read fully into memory before anything is written. An empty array
            // still produces a serialized empty list.
            foreach (string file in Files)
            {
                // The path is stored as given. DeCompress later keeps only its file-name part.
                fileNamePool.Add(new SerializeFileInfo(file, File.ReadAllBytes(file)));
            }

            //使用获取 System.IO.Stream 参数的 BinaryFormatter 构造函数
            // 1.序列化二进制格式的所有数据
            //  ---序列化 --------------------------------------------
            //  |序列化所有的文件名                                   |
            //  |                                                    |
            //  --------------------------------------------------------
            // 2.写入GZipStream
            // 3.GZipStream将序列化后的数据压缩
            IFormatter formatter = new BinaryFormatter();
            using (Stream stream = new MemoryStream())
            {
                //2.序列化二进制格式的数据
                formatter.Serialize(stream, fileNamePool);
                // Serialize leaves the position at the end of the stream. Without this rewind the
                // copy loop would read nothing and write an empty gzip stream.
                stream.Position = 0;

                //3.将压缩文件的数据存入fileName压缩文件
                using (Stream outFileStream = new FileStream(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                {
                    // GZipStream is created without leaveOpen, so disposing it writes the gzip
                    // trailer and also closes outFileStream.
                    using (GZipStream gzStream = new GZipStream(outFileStream, CompressionMode.Compress))
                    {
                        byte[] tempBytes = new byte[4096];   //4k分片压缩
                        int n;
                        // The payload is copied in chunks: a 10000-byte payload is read as 4096,
                        // 4096 and 1808 bytes, then Read returns 0 and the loop ends.
                        while ((n = stream.Read(tempBytes, 0, tempBytes.Length)) != 0)
                        {
                            gzStream.Write(tempBytes, 0, n);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 压缩文件(静态方法),返回压缩后文件的byte[]
        /// </summary>
        /// <param name="Files">文件路径</param>
        public static byte[] Compress(string[] Files)
        {
            //声明可序列化的List容器,将被序列化的数据
            ArrayList fileNamePool = new ArrayList();
            foreach (string file in Files)
            {
                fileNamePool.Add(new SerializeFileInfo(file, File.ReadAllBytes(file)));
            }

            //使用获取 System.IO.Stream 参数的 BinaryFormatter 构造函数
            // 1.序列化二进制格式的所有数据
            //  ---序列化 --------------------------------------------
            //  |序列化所有的文件名                                   |
            //  |                                                    |
            //  --------------------------------------------------------
            // 2.写入GZipStream
            // 3.GZipStream将序列化后的数据压缩
            IFormatter formatter = new BinaryFormatter();
            using (Stream inputStream = new MemoryStream())
            {
                formatter.Serialize(inputStream, fileNamePool);
                // Rewind the serialized payload so the copy loop reads it from the start.
                inputStream.Position = 0;

                // ToArray still returns the buffered bytes after this stream is closed, which the
                // next steps rely on.
                using (MemoryStream outBufferStream = new MemoryStream())
                {
                    //3.将压缩后的文件数据存入byte[]
                    using (GZipStream gzStream = new GZipStream(outBufferStream, CompressionMode.Compress))
                    {
                        byte[] tempBytes = new byte[4096];   //4k分片压缩
                        int n;
                        while ((n = inputStream.Read(tempBytes, 0, tempBytes.Length)) != 0)
                        {
                            gzStream.Write(tempBytes, 0, n);
                        }
                        // Closing first writes the gzip footer into outBufferStream. Calling
                        // ToArray before this would return truncated, undecodable data.
                        gzStream.Close();

                        //返回压缩后的字节数组
                        return outBufferStream.ToArray();
                    }
                }
            }
        }

        #endregion
        #region 文件解压/解压文件夹

        /// <summary>
        /// 文件解压(静态方法)
        /// </summary>
        /// <param name="fileName">压缩文件路径</param>
        /// <param name="dirPath">解压后文件路径</param>
        public static void DeCompress(string fileName, string dirPath)
        {
            // The file stream is disposed after extraction finishes, even if an exception is
            // thrown.
            using (Stream inputStream = File.OpenRead(fileName)) DeCompress(inputStream, dirPath);
        }

        /// <summary>
        /// 文件解压(静态方法)
        /// </summary>
        /// <param name="source">压缩文件的流</param>
        /// <param name="dirPath">解压后文件路径</param>
        public static void DeCompress(Stream source, string dirPath)
        {
            using (Stream bufferStream = new MemoryStream())
            {
                // leaveOpen is true, so the caller's stream stays open and the caller is
                // responsible for it.
                using (GZipStream gzStream = new GZipStream(source, System.IO.Compression.CompressionMode.Decompress, true))
                {
                    byte[] tempBytes = new byte[4096];   //4k分片解压缩
                    int n;
                    while ((n = gzStream.Read(tempBytes, 0, tempBytes.Length)) != 0)
                    {
                        // The whole decompressed payload is buffered in memory before
                        // deserialization starts.
                        bufferStream.Write(tempBytes, 0, n);
                    }
                }
                // ------------------
                //解压后得到的是所有序列化的多个文件数据
                //  ---序列化 --------------------------------------------
                //  |序列化所有的文件名                                   |
                //  |                                                    |
                //  --------------------------------------------------------
                bufferStream.Flush(); bufferStream.Position = 0;

                BinaryFormatter binaryFormatter = new BinaryFormatter();
                // Type names in the payload are resolved through this binder during Deserialize.
                binaryFormatter.Binder = new Version1ToVersion2DeserializationBinder();

                // The cast throws InvalidCastException if the root object is not an ArrayList. The
                // foreach cast on the next line throws if any element is not a SerializeFileInfo.
                ArrayList list = (ArrayList)(binaryFormatter.Deserialize(bufferStream)); //序列化反序列化后得到所有文件序列化对象列表
                foreach (SerializeFileInfo sfi in list)
                {
                    // 生成文件,一次写一个文件
                    // -----------------
                    using (FileStream stream = new FileStream(Path.Combine(dirPath, Path.GetFileName(sfi.FileName)), FileMode.Create, System.IO.FileAccess.Write))
                    {
                        stream.Write(sfi.FileBuffer, 0, sfi.FileBuffer.Length);
                        stream.Close();
                    }
                }
            }
            
        }

        #endregion
        #region GZip解压/压缩 String/byte[]
        /// <summary>
        /// GZip压缩字符串(静态方法)
        /// </summary>
        /// <param name="rawString">待压缩的字符串</param>
        public static string GZipCompressString(string rawString)
        {
            // Null or empty input returns "" without running gzip.
            if (string.IsNullOrEmpty(rawString) || rawString.Length == 0)
            {
                return "";
            }
            else
            {
                byte[] rawData = System.Text.Encoding.UTF8.GetBytes(rawString);
                // Compress resolves to the byte[] overload here.
                byte[] zippedData = Compress(rawData);
                // Base64 turns the binary output into text at 4 characters per 3 bytes, rounded
                // up, so 20 gzip bytes become 28 characters.
                return Convert.ToBase64String(zippedData);
            }


        }

        /// <summary>
        /// GZip压缩字节数组(静态方法)
        /// </summary>
        /// <param name="rawData">待压缩的字节数组</param>
        public static byte[] Compress(byte[] rawData)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // leaveOpen is true so the MemoryStream is still open after Close, which writes
                // the gzip footer, and ToArray then returns the complete gzip data.
                GZipStream compressedzipStream = new GZipStream(stream, CompressionMode.Compress, true);
                compressedzipStream.Write(rawData, 0, rawData.Length);
                compressedzipStream.Close();
                return stream.ToArray();
            }
        }

        /// <summary>
        /// GZip解压字符串(静态方法)
        /// </summary>
        /// <param name="zippedString">待解压的字符串</param>
        public static string GZipDecompressString(string zippedString)
        {
            // Null or empty input returns "", which mirrors GZipCompressString.
            if (string.IsNullOrEmpty(zippedString) || zippedString.Length == 0)
            {
                return "";
            }
            else
            {
                // FromBase64String throws FormatException if the text is not valid Base64.
                byte[] zippedData = System.Convert.FromBase64String(zippedString);
                return System.Text.Encoding.UTF8.GetString(Decompress(zippedData));
            }


        }

        /// <summary>
        /// GZip解压字节数组(静态方法)
        /// </summary>
        /// <param name="zippedData">待解压的字节数组</param>
        public static byte[] Decompress(byte[] zippedData)
        {
            using (MemoryStream memoryStream = new MemoryStream(zippedData))
            {
                // Decompressing bytes that are not gzip data throws InvalidDataException, which
                // surfaces when Read is called.
                GZipStream compressedzipStream = new GZipStream(memoryStream, CompressionMode.Decompress);
                MemoryStream outBuffer = new MemoryStream();
                byte[] block = new byte[1024];
                while (true)
                {
                    // Read can return fewer bytes than the block size, so only bytesRead bytes are
                    // copied. A return of 0 means the end of the stream.
                    int bytesRead = compressedzipStream.Read(block, 0, block.Length);
                    if (bytesRead <= 0)
                        break;
                    else
                        outBuffer.Write(block, 0, bytesRead);
                }
                compressedzipStream.Close();
                // The result is the original uncompressed bytes, so Decompress(Compress(x)) gives
                // back x.
                return outBuffer.ToArray();
            }

            
        }
        #endregion
    }

}
