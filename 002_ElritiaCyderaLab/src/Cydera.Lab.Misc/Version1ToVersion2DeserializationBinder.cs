/*
 * Resolves each serialized type by its name alone, inside the assembly that defines this binder,
 * so the assembly name recorded in the stream, including its version, plays no part.
 */
using System;
using System.Runtime.Serialization;

namespace Cydera.Lab.Misc
{
    /// <summary>
    /// 反序列化绑定器:将其他版本程序集写入的类型绑定到当前运行的程序集
    /// </summary>
    public sealed class Version1ToVersion2DeserializationBinder : SerializationBinder
    {
        /// <summary>
        /// 当前程序集中有该类型时返回它,否则返回null交由格式化器自行绑定
        /// </summary>
        /// <param name="assemblyName">序列化时的程序集名</param>
        /// <param name="typeName">序列化时的类型名</param>
        public override Type BindToType(string assemblyName, string typeName)
        {
            return typeof(Version1ToVersion2DeserializationBinder).Assembly.GetType(typeName);
        }
    }
}
