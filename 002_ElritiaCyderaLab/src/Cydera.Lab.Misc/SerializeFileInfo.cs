using System;

namespace Cydera.Lab.Misc
{
    /// <summary>
    /// 可序列化的文件信息(文件名和文件内容),供ZipHelper压缩/解压使用
    /// </summary>
    [Serializable]
    public class SerializeFileInfo
    {
        /// <summary>
        /// 创建文件信息
        /// </summary>
        /// <param name="fileName">文件路径</param>
        /// <param name="fileBuffer">文件内容</param>
        public SerializeFileInfo(string fileName, byte[] fileBuffer)
        {
            // The array reference is stored as passed, so later writes to the caller's array show
            // through FileBuffer.
            FileName = fileName;
            FileBuffer = fileBuffer;
        }

        /// <summary>
        /// 文件路径
        /// </summary>
        public string FileName { get; }

        /// <summary>
        /// 文件内容
        /// </summary>
        public byte[] FileBuffer { get; }
    }
}
