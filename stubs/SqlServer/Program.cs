// SQL Server 替身(stand-in): 仅供在本机运行本库, 不是 SQL Server.
// 在 127.0.0.1 上应答 System.Data.SqlClient 所用的 TDS 子集, 每条语句交给 SQLite 执行.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class Server
    {
        /// <summary>
        /// 所有连接共享的SQLite内存数据库的连接字符串
        /// </summary>
        public readonly string Database = $"Data Source=standin-{Guid.NewGuid():N};Mode=Memory;Cache=Shared";

        /// <summary>
        /// 已创建的存储过程: 名称 -> (过程体, RETURN表达式)
        /// </summary>
        public readonly ConcurrentDictionary<string, (string Body, string Return)> Procedures = new ConcurrentDictionary<string, (string, string)>(StringComparer.OrdinalIgnoreCase);

        readonly SqliteConnection keeper;
        readonly TcpListener listener;

        /// <summary>
        /// 监听的端口
        /// </summary>
        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        Server(int port)
        {
            // An in-memory SQLite database lives only while some connection to it is open, so this
            // one stays open; unlike SQL Server, no data outlives the process.
            keeper = new SqliteConnection(Database);
            keeper.Open();
            // Only loopback is bound, unlike SQL Server, which can accept remote connections.
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        /// <summary>
        /// 启动替身: 先把每个sql文件作为一个批处理执行, 再在127.0.0.1:port上监听
        /// </summary>
        public static Server Start(int port, params string[] sqlFiles)
        {
            Server server = new Server(port);
            using (Session session = new Session(server, null))
            {
                foreach (string file in sqlFiles)
                    session.Batch(File.ReadAllText(file));
            }
            server.listener.Start();
            new Thread(server.Accept) { IsBackground = true }.Start();
            return server;
        }

        void Accept()
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                client.NoDelay = true;
                new Thread(() => new Session(this, client).Run()) { IsBackground = true }.Start();
            }
        }

        static void Main(string[] args)
        {
            if (args.Length > 0 && !int.TryParse(args[0], out _))
            {
                Console.WriteLine("usage: SqlServer [port] [file.sql ...]");
                return;
            }
            int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
            Server server = Start(port, args.Length > 1 ? args[1..] : new string[0]);
            Console.WriteLine($"SQL Server stand-in (SQLite) listening on 127.0.0.1:{server.Port}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
