/*
 * Stores each Symbol=Code argument as a SymbolLib row, reads the whole table back into a DataSet,
 * maps its rows to SymbolLib objects and prints each code beside its ADES-encrypted and decrypted
 * forms. It then counts the rows and prints a pagination string for them. Finally it compresses
 * the folder given as the first argument into a randomly named temp archive and unpacks it into a
 * fresh temp folder, listing each file with its size. The connection string must be set before the
 * first DataHelper call.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using Cydera.Lab.Entity;
using Cydera.Lab.Misc;

namespace Cydera.Lab.Example
{
    /// <summary>
    /// 示例: 保存并读取SymbolLib, 分页链接, 加密解密, 压缩解压文件夹
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: dotnet run --project example -- <folder> <Symbol=CharacteristicCode> [...]");
                return;
            }
            DataHelper.ConnectionString = ConfigurationManager.ConnectionStrings["CyderaLab"].ConnectionString;

            for (int i = 1; i < args.Length; i++)
            {
                // Splitting into at most two parts keeps any later '=' inside the code, so "A=b=c"
                // stores Symbol "A" with code "b=c". An argument with no '=' gives a one-element
                // array and is stored with an empty code.
                string[] pair = args[i].Split('=', 2);
                int rows = DataHelper.ExecuteNonQuery("INSERT INTO SymbolLib (Symbol, CharacteristicCode) VALUES (@Symbol, @Code)",
                    DataHelper.NewParameter("@Symbol", pair[0]), DataHelper.NewParameter("@Code", pair.Length > 1 ? pair[1] : ""));
                Console.WriteLine($"stored {args[i]}: {rows} row(s)");
            }

            DataSet ds = new DataSet();
            DataHelper.ExecuteDataSet("SELECT Symbol, CharacteristicCode FROM SymbolLib", ds, "SymbolLib");
            foreach (SymbolLib symbol in ds.Tables["SymbolLib"].ToList<SymbolLib>())
            {
                string cipher = ADES.Encrypt(symbol.CharacteristicCode ?? "");
                Console.WriteLine($"{symbol.Symbol} = {symbol.CharacteristicCode}, encrypted {cipher}, decrypted {ADES.Decrypt(cipher)}");
            }

            int count = Convert.ToInt32(DataHelper.ExecuteScalar("SELECT COUNT(*) FROM SymbolLib"));
            Console.WriteLine($"count: {count}");
            // (count + 9) / 10 rounds up to whole pages of ten rows, so 23 rows give 3 pages and 0
            // rows give 0.
            Console.WriteLine(DataHelper.Pagination(count, (count + 9) / 10, 1, 10, "symbols"));

            string archive = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".gz");
            ZipHelper.Compress(args[0], archive);
            string target = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName + Path.DirectorySeparatorChar;
            ZipHelper.DeCompress(archive, target);
            Console.WriteLine($"unpacked {archive} into {target}:");
            foreach (string file in Directory.GetFiles(target))
                Console.WriteLine($"  {Path.GetFileName(file)}: {new FileInfo(file).Length} bytes");
        }
    }
}
