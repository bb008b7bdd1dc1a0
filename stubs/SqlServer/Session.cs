// SQL Server 替身(stand-in): 一个TDS连接, 仅供在本机运行本库, 不是 SQL Server.
// 每条语句、参数和事务都交给该连接自己的SQLite连接; 计数、行、返回值和错误信息都来自SQLite.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    sealed class Session : IDisposable
    {
        const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
        const ushort More = 0x01, Error = 0x02, Count = 0x10;
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static readonly string[] Kinds = { "int", "bigint", "bit", "float", "decimal", "datetime", "nvarchar", "varbinary" };
        static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        readonly Server server;
        readonly TcpClient client;
        readonly SqliteConnection db;
        readonly MemoryStream reply = new MemoryStream();
        readonly BinaryWriter w;
        BinaryReader r;
        SqliteTransaction tx;
        long txId, complete;

        public Session(Server server, TcpClient client)
        {
            this.server = server;
            this.client = client;
            db = new SqliteConnection(server.Database);
            db.Open();
            w = new BinaryWriter(reply);
        }

        /// <summary>
        /// 逐个读取请求消息并应答, 直到客户端断开
        /// </summary>
        public void Run()
        {
            using (this)
            {
                NetworkStream net = client.GetStream();
                try
                {
                    for (byte[] message; (message = Receive(net, out byte type)) != null; Send(net))
                    {
                        reply.SetLength(0);
                        complete = 0;
                        r = new BinaryReader(new MemoryStream(message));
                        try
                        {
                            Handle(type);
                        }
                        catch (Exception e) when (!(e is IOException))
                        {
                            reply.SetLength(complete);
                            reply.Position = complete;
                            ErrorToken(e.Message);
                            DoneToken(Done, Error, 0, 0);
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// 读取一个消息: 包头8字节(长度为大端), 状态位0x01表示最后一个包
        /// </summary>
        static byte[] Receive(Stream net, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            while (net.ReadAtLeast(header, 8, false) == 8)
            {
                byte[] payload = new byte[(header[2] << 8 | header[3]) - 8];
                if (net.ReadAtLeast(payload, payload.Length, false) < payload.Length)
                    break;
                message.Write(payload);
                if ((header[1] & 0x01) != 0)
                {
                    type = header[0];
                    return message.ToArray();
                }
            }
            return null;
        }

        /// <summary>
        /// 以不超过4096字节的包发送应答, 每个包一次写入
        /// </summary>
        void Send(Stream net)
        {
            byte[] data = reply.ToArray();
            int offset = 0;
            byte id = 1;
            do
            {
                int n = Math.Min(4088, data.Length - offset);
                byte[] packet = new byte[n + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(offset + n == data.Length ? 1 : 0);
                packet[2] = (byte)((n + 8) >> 8);
                packet[3] = (byte)(n + 8);
                packet[6] = id++;
                Array.Copy(data, offset, packet, 8, n);
                net.Write(packet);
                offset += n;
            } while (offset < data.Length);
        }

        void Handle(byte type)
        {
            switch (type)
            {
                case 0x12: // PRELOGIN: VERSION, ENCRYPTION(0x02 不支持加密), INSTOPT, MARS
                    w.Write(new byte[] { 0x00, 0, 21, 0, 6, 0x01, 0, 27, 0, 1, 0x02, 0, 28, 0, 1, 0x04, 0, 29, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 0x02, 0, 0 });
                    break;
                case 0x10: // LOGIN7: 接受任何登录
                    byte[] name = Encoding.Unicode.GetBytes("StandIn");
                    w.Write((byte)0xAD);
                    w.Write((ushort)(10 + name.Length));
                    w.Write(new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04, (byte)(name.Length / 2) });
                    w.Write(name);
                    w.Write(new byte[] { 15, 0, 0, 0 });
                    EnvChange(7, Collation, new byte[0]);
                    DoneToken(Done, 0, 0, 0);
                    break;
                case 0x01: // SQL批处理
                    SkipHeaders();
                    Batch(Encoding.Unicode.GetString(r.ReadBytes((int)(r.BaseStream.Length - r.BaseStream.Position))));
                    break;
                case 0x03:
                    SkipHeaders();
                    Rpc();
                    break;
                case 0x0E:
                    SkipHeaders();
                    Transaction(r.ReadUInt16());
                    break;
                default:
                    throw new NotSupportedException($"TDS message type 0x{type:X2}");
            }
        }

        void SkipHeaders() => r.ReadBytes(r.ReadInt32() - 4);

        /// <summary>
        /// 执行一个批处理: CREATE PROCEDURE 由替身保存, 其余交给SQLite
        /// </summary>
        public void Batch(string sql)
        {
            Match m = Regex.Match(sql, @"^\s*CREATE\s+PROC(?:EDURE)?\s+([^\s(]+)(.*?)\bAS\b(.*?)(?:\bRETURN\b(.*?))?[\s;]*$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            if (m.Success)
            {
                // The procedure is kept only as text in server.Procedures, with brackets and
                // schema dropped from its name, and nothing in it is parsed or checked. SQL Server
                // compiles the procedure and rejects CREATE when the name already exists, while
                // here a second definition silently replaces the first.
                server.Procedures[ProcName(m.Groups[1].Value)] = (m.Groups[3].Value, m.Groups[4].Success ? m.Groups[4].Value : null);
                DoneToken(Done, 0, 0, 0);
                return;
            }
            long changes = Run(sql, null, Done);
            DoneToken(Done, changes < 0 ? (ushort)0 : Count, 0, Math.Max(changes, 0));
        }

        static string ProcName(string name) => name.Replace("[", "").Replace("]", "").Split('.').Last();

        /// <summary>
        /// RPC: sp_executesql(ProcID 10)或按名称调用的存储过程
        /// </summary>
        void Rpc()
        {
            ushort nameLength = r.ReadUInt16();
            string name = nameLength == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(nameLength * 2));
            if (name == null && r.ReadUInt16() != 10)
                throw new NotSupportedException("only sp_executesql is supported by procedure id");
            r.ReadUInt16();
            List<(string Name, object Value)> args = new List<(string, object)>();
            while (r.BaseStream.Position < r.BaseStream.Length)
            {
                string argName = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                r.ReadByte();
                args.Add((argName, Param()));
            }
            long changes;
            int status = 0;
            if (name == null)
            {
                changes = Run((string)args[0].Value, args.Skip(2), DoneInProc);
            }
            else
            {
                if (!server.Procedures.TryGetValue(ProcName(name), out (string Body, string Return) proc))
                    throw new InvalidOperationException($"Could not find stored procedure '{name}'.");
                changes = string.IsNullOrWhiteSpace(proc.Body) ? -1 : Run(proc.Body, args, DoneInProc);
                if (proc.Return != null)
                {
                    using (SqliteCommand command = Command("SELECT " + proc.Return, args))
                        status = Convert.ToInt32(command.ExecuteScalar(), Invariant);
                }
            }
            DoneToken(DoneInProc, changes < 0 ? More : (ushort)(More | Count), 0, Math.Max(changes, 0));
            w.Write((byte)0x79);
            w.Write(status);
            DoneToken(DoneProc, 0, 0, 0);
        }

        /// <summary>
        /// 读取一个RPC参数值(TYPE_INFO之后是值), NULL为null
        /// </summary>
        object Param()
        {
            byte type = r.ReadByte();
            switch (type)
            {
                case 0x26: // INTN
                case 0x68: // BITN
                case 0x6D: // FLTN
                case 0x6F: // DATETIMN
                    r.ReadByte();
                    int length = r.ReadByte();
                    if (length == 0)
                        return null;
                    if (type == 0x68)
                        return r.ReadByte() != 0;
                    if (type == 0x6D)
                        return length == 4 ? r.ReadSingle() : r.ReadDouble();
                    if (type == 0x6F)
                        return new DateTime(1900, 1, 1).AddDays(r.ReadInt32()).AddTicks((long)Math.Round(r.ReadUInt32() * 100000L / 3.0));
                    return length == 1 ? r.ReadByte() : length == 2 ? r.ReadInt16() : length == 4 ? r.ReadInt32() : (object)r.ReadInt64();
                case 0x6A: // DECIMALN
                case 0x6C: // NUMERICN
                    r.ReadBytes(2);
                    byte scale = r.ReadByte();
                    length = r.ReadByte();
                    if (length == 0)
                        return null;
                    bool negative = r.ReadByte() == 0;
                    byte[] m = new byte[16];
                    r.Read(m, 0, length - 1);
                    return new decimal(BitConverter.ToInt32(m, 0), BitConverter.ToInt32(m, 4), BitConverter.ToInt32(m, 8), negative, scale);
                case 0xE7: // NVARCHAR
                case 0xA5: // BIGVARBINARY
                    ushort max = r.ReadUInt16();
                    if (type == 0xE7)
                        r.ReadBytes(5);
                    byte[] data = max == 0xFFFF ? Plp() : Bytes(r.ReadUInt16(), 0xFFFF);
                    return data == null || type == 0xA5 ? data : Encoding.Unicode.GetString(data);
                case 0x63: // NTEXT
                    r.ReadBytes(9);
                    data = Bytes(r.ReadInt32(), -1);
                    return data == null ? null : Encoding.Unicode.GetString(data);
                default:
                    throw new NotSupportedException($"parameter type 0x{type:X2}");
            }
        }

        byte[] Bytes(int length, int nullLength) => length == nullLength ? null : r.ReadBytes(length);

        /// <summary>
        /// 分块的值: 总长度(u64), 各块(u32长度+数据), 以长度0结束
        /// </summary>
        byte[] Plp()
        {
            if (r.ReadUInt64() == ulong.MaxValue)
                return null;
            MemoryStream data = new MemoryStream();
            for (int n; (n = r.ReadInt32()) != 0;)
                data.Write(r.ReadBytes(n));
            return data.ToArray();
        }

        /// <summary>
        /// 事务请求: 5开始, 7提交, 8回滚
        /// </summary>
        void Transaction(ushort request)
        {
            if (request == 5)
            {
                tx = db.BeginTransaction();
                EnvChange(8, BitConverter.GetBytes(++txId), new byte[0]);
            }
            else if (request == 7 || request == 8)
            {
                if (request == 7)
                    tx.Commit();
                else
                    tx.Rollback();
                tx.Dispose();
                tx = null;
                EnvChange((byte)(request == 7 ? 9 : 10), new byte[0], BitConverter.GetBytes(txId));
            }
            else
            {
                throw new NotSupportedException($"transaction request {request}");
            }
            DoneToken(Done, 0, 0, 0);
        }

        SqliteCommand Command(string sql, IEnumerable<(string Name, object Value)> args)
        {
            SqliteCommand command = db.CreateCommand();
            command.CommandText = sql;
            command.Transaction = tx;
            foreach ((string name, object value) in args ?? Enumerable.Empty<(string, object)>())
                command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            return command;
        }

        /// <summary>
        /// 用SQLite执行语句, 发送每个结果集, 返回修改的行数(没有修改为-1)
        /// </summary>
        long Run(string sql, IEnumerable<(string Name, object Value)> args, byte done)
        {
            using (SqliteCommand command = Command(sql, args))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                do
                {
                    if (reader.FieldCount > 0)
                        Result(reader, done);
                } while (reader.NextResult());
                return reader.RecordsAffected;
            }
        }

        /// <summary>
        /// 发送一个结果集: 列类型取自表声明的类型, 否则取自值
        /// </summary>
        void Result(SqliteDataReader reader, byte done)
        {
            int n = reader.FieldCount;
            // Column types come from SQLite's declared type name or from the first non-null value,
            // not from a SQL Server column definition. Integers become int only if every value
            // fits in 32 bits, so a value of 3000000000 makes the whole column bigint.
            string[] declared = Enumerable.Range(0, n).Select(i => reader.GetDataTypeName(i).ToLowerInvariant()).ToArray();
            List<object[]> rows = new List<object[]>();
            while (reader.Read())
            {
                object[] row = new object[n];
                reader.GetValues(row);
                rows.Add(row);
            }
            string[] kinds = new string[n];
            byte[] scales = new byte[n];
            for (int i = 0; i < n; i++)
            {
                kinds[i] = Kind(declared[i], rows.Select(row => row[i]).ToList());
                foreach (object[] row in rows)
                {
                    row[i] = Cast(kinds[i], row[i]);
                    if (row[i] is decimal d)
                        scales[i] = Math.Max(scales[i], d.Scale);
                }
            }
            w.Write((byte)0x81);
            w.Write((ushort)n);
            for (int i = 0; i < n; i++)
            {
                // Every column is sent with user type 0 and the nullable flag set, whatever the
                // source column allows, whereas SQL Server reports each column's own nullability.
                w.Write(0);
                w.Write((ushort)0x0001);
                TypeInfo(kinds[i], scales[i]);
                byte[] name = Encoding.Unicode.GetBytes(reader.GetName(i));
                w.Write((byte)(name.Length / 2));
                w.Write(name);
            }
            foreach (object[] row in rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < n; i++)
                    Value(kinds[i], row[i], scales[i]);
            }
            DoneToken(done, More | Count, 0xC1, rows.Count);
        }

        static string Kind(string declared, List<object> values)
        {
            if (declared == "varchar")
                return "nvarchar";
            if (Kinds.Contains(declared))
                return declared;
            switch (values.FirstOrDefault(v => !(v is DBNull)))
            {
                case long _:
                    return values.All(v => v is DBNull || v is long l && l >= int.MinValue && l <= int.MaxValue) ? "int" : "bigint";
                case double _:
                    return "float";
                case byte[] _:
                    return "varbinary";
                default:
                    return "nvarchar";
            }
        }

        static object Cast(string kind, object value)
        {
            if (value is DBNull)
                return null;
            switch (kind)
            {
                case "int": return Convert.ToInt32(value, Invariant);
                case "bigint": return Convert.ToInt64(value, Invariant);
                case "bit": return Convert.ToInt64(value, Invariant) != 0;
                case "float": return Convert.ToDouble(value, Invariant);
                case "decimal": return Convert.ToDecimal(value, Invariant);
                case "datetime": return Convert.ToDateTime(value, Invariant);
                case "varbinary": return (byte[])value;
                default: return Convert.ToString(value, Invariant);
            }
        }

        void TypeInfo(string kind, byte scale)
        {
            switch (kind)
            {
                case "int": w.Write(new byte[] { 0x26, 4 }); break;
                case "bigint": w.Write(new byte[] { 0x26, 8 }); break;
                case "bit": w.Write(new byte[] { 0x68, 1 }); break;
                case "float": w.Write(new byte[] { 0x6D, 8 }); break;
                // Decimals are always described as precision 38 with the widest scale seen in the
                // column, and text and binary columns as unlimited-length types, whereas SQL
                // Server sends each column's declared precision and length.
                case "decimal": w.Write(new byte[] { 0x6A, 17, 38, scale }); break;
                case "datetime": w.Write(new byte[] { 0x6F, 8 }); break;
                case "varbinary": w.Write(new byte[] { 0xA5, 0xFF, 0xFF }); break;
                default: w.Write(new byte[] { 0xE7, 0xFF, 0xFF }); w.Write(Collation); break;
            }
        }

        void Value(string kind, object value, byte scale)
        {
            if (kind == "nvarchar" || kind == "varbinary")
            {
                byte[] data = value as byte[] ?? (value == null ? null : Encoding.Unicode.GetBytes((string)value));
                w.Write(data == null ? ulong.MaxValue : (ulong)data.Length);
                if (data == null)
                    return;
                if (data.Length > 0)
                {
                    w.Write(data.Length);
                    w.Write(data);
                }
                w.Write(0);
                return;
            }
            switch (value)
            {
                case null: w.Write((byte)0); break;
                case int i: w.Write((byte)4); w.Write(i); break;
                case long l: w.Write((byte)8); w.Write(l); break;
                case bool b: w.Write((byte)1); w.Write(b); break;
                case double f: w.Write((byte)8); w.Write(f); break;
                case decimal d:
                    byte[] magnitude = new byte[16];
                    BigInteger.Parse(Math.Abs(d).ToString("F" + scale, Invariant).Replace(".", "")).TryWriteBytes(magnitude, out _, true);
                    w.Write((byte)17);
                    w.Write((byte)(d < 0 ? 0 : 1));
                    w.Write(magnitude);
                    break;
                case DateTime t:
                    w.Write((byte)8);
                    w.Write((t.Date - new DateTime(1900, 1, 1)).Days);
                    w.Write((uint)Math.Round(t.TimeOfDay.Ticks * 3 / 100000.0));
                    break;
            }
        }

        void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(3 + newValue.Length + oldValue.Length));
            w.Write(type);
            w.Write((byte)newValue.Length);
            w.Write(newValue);
            w.Write((byte)oldValue.Length);
            w.Write(oldValue);
        }

        void DoneToken(byte token, ushort status, ushort command, long count)
        {
            w.Write(token);
            w.Write(status);
            w.Write(command);
            w.Write(count);
            complete = reply.Length;
        }

        void ErrorToken(string message)
        {
            byte[] text = Encoding.Unicode.GetBytes(message), server = Encoding.Unicode.GetBytes("StandIn");
            w.Write((byte)0xAA);
            w.Write((ushort)(14 + text.Length + server.Length));
            w.Write(50000);
            w.Write((byte)1);
            w.Write((byte)16);
            w.Write((ushort)(text.Length / 2));
            w.Write(text);
            w.Write((byte)(server.Length / 2));
            w.Write(server);
            w.Write((byte)0);
            w.Write(1);
        }

        public void Dispose()
        {
            tx?.Dispose();
            db.Dispose();
            client?.Dispose();
        }
    }
}
