using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using MelsaFen.Business;
using MelsaFen.Props;

namespace MelsaFen.DataAccess
{
    /// <summary>
    /// Yeni kurulum: StockDatabase.sdf yoksa yeni veritabanını (tablolar ve kodun varsaydığı satırlar) gömülü StockDatabase.sql betiğinden oluşturur
    /// (kurulumun şablon dosyasının yerine). Kodun kendi şema yükseltmeleri bunun üzerine çalışır.
    /// </summary>
    public static class StockDatabaseSchema
    {
        /// <summary>
        /// Açılışta çağrılır. Dosya yoksa oluşturup true, varsa dokunmadan false döner. EF bağlantısı
        /// (|DataDirectory|StockDatabase.sdf) ham SQL ile aynı dosyayı görsün diye DataDirectory burada
        /// FileProps.DatabasePath klasörüne ayarlanır.
        /// </summary>
        public static bool EnsureCreated()
        {
            string path = FileProps.DatabasePath;
            string dir = Path.GetDirectoryName(path);
            AppDomain.CurrentDomain.SetData("DataDirectory", dir);
            if (File.Exists(path))
                return false;

            Directory.CreateDirectory(dir);
            using (var engine = new SqlCeEngine(FileProps.ConnString))
                engine.CreateDatabase();
            try
            {
                using (var con = new SqlCeConnection(FileProps.ConnString))
                {
                    con.Open();
                    using (var tx = con.BeginTransaction())
                    {
                        foreach (string statement in Statements())
                            using (var cmd = new SqlCeCommand(statement, con, tx))
                                cmd.ExecuteNonQuery();
                        tx.Commit();
                    }
                }
            }
            catch
            {
                // Yarım kalmış dosya bir sonraki açılışta veritabanı sanılmasın.
                File.Delete(path);
                throw;
            }

            Logger.Info("StockDatabaseSchema", "Yeni veritabanı oluşturuldu: " + path);
            return true;
        }

        /// <summary>Betiğin GO satırlarıyla ayrılmış komutları (-- yorum satırları atlanır).</summary>
        private static IEnumerable<string> Statements()
        {
            string script;
            using (var stream = typeof(StockDatabaseSchema).Assembly.GetManifestResourceStream("StockDatabase.sql"))
            using (var reader = new StreamReader(stream))
                script = reader.ReadToEnd();

            var current = new List<string>();
            foreach (string line in script.Split('\n').Select(l => l.TrimEnd('\r')))
            {
                if (line.Trim().Equals("GO", StringComparison.OrdinalIgnoreCase))
                {
                    if (current.Count > 0) yield return string.Join("\n", current);
                    current.Clear();
                }
                else if (line.Trim().Length > 0 && !line.TrimStart().StartsWith("--"))
                    current.Add(line);
            }
            if (current.Count > 0) yield return string.Join("\n", current);
        }
    }
}
