using System;
using System.Data.SqlServerCe;
using System.IO;
using Xunit;

namespace MelsaFen.Tests
{
    /// <summary>SQL Server Compact replacement (stubs/System.Data.SqlServerCe): the SQL CE dialect the code writes, run on SQLite.</summary>
    public class SqlCeTests : IDisposable
    {
        private readonly string _file = Path.Combine(Path.GetTempPath(), "sqlce-" + Guid.NewGuid().ToString("N") + ".sdf");
        private readonly SqlCeConnection _con;

        public SqlCeTests()
        {
            string cs = "Data Source=" + _file + ";Max Database Size=4091;";
            using (var engine = new SqlCeEngine(cs)) engine.CreateDatabase();
            _con = new SqlCeConnection(cs);
            _con.Open();
            Exec("CREATE TABLE [QUICKSALESTABS] ([ID] INT NOT NULL IDENTITY (1,1),[TABINDEX] SMALLINT NOT NULL,[TABNAME] NVARCHAR(50) NOT NULL)");
        }

        public void Dispose()
        {
            _con.Dispose();
            foreach (string f in Directory.GetFiles(Path.GetTempPath(), Path.GetFileName(_file) + "*")) File.Delete(f);
        }

        private object Exec(string sql, string name = null, object value = null)
        {
            using (var cmd = new SqlCeCommand(sql, _con))
            {
                if (name != null) cmd.Parameters.AddWithValue(name, value);
                return cmd.ExecuteScalar();
            }
        }

        [Fact]
        public void RoundTripKeepsSqlCeTypesAndDialect()
        {
            Exec("INSERT INTO [QUICKSALESTABS] ([TABINDEX],[TABNAME]) VALUES (1, @n)", "@n", "Sebze");
            Exec("INSERT INTO [QUICKSALESTABS] ([TABINDEX],[TABNAME]) VALUES (2, N'Meyve')");
            Assert.Equal(2, Convert.ToInt32(Exec("SELECT CAST(@@IDENTITY AS int)")));
            Assert.Equal(2, (int)Exec("SELECT COUNT(*) FROM QUICKSALESTABS"));

            using (var cmd = new SqlCeCommand("SELECT TOP(1) ID, TABINDEX, TABNAME + ' sekmesi', GETDATE() FROM QUICKSALESTABS ORDER BY ID DESC", _con))
            using (SqlCeDataReader r = cmd.ExecuteReader())
            {
                Assert.True(r.Read());
                Assert.Equal(2, (int)r["ID"]);
                Assert.Equal((short)2, (short)r["TABINDEX"]);
                Assert.Equal("Meyve sekmesi", r.GetString(2));
                Assert.True(Math.Abs((DateTime.Now - (DateTime)r.GetValue(3)).TotalMinutes) < 1);
                Assert.False(r.Read());
            }
        }

        [Fact]
        public void InformationSchemaAndIdentityReseedAsSqlCeIdentityHelperWritesThem()
        {
            Assert.Equal(1, (int)Exec("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'QUICKSALESTABS'"));
            Assert.Equal(0, (int)Exec("SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'QUICKSALESTABS' AND COLUMN_NAME = 'USERID'"));
            Assert.Equal(1L, Convert.ToInt64(Exec("SELECT AUTOINC_NEXT FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @t AND COLUMN_NAME = 'ID'", "@t", "QUICKSALESTABS")));

            Exec("ALTER TABLE [QUICKSALESTABS] ALTER COLUMN [ID] IDENTITY (42, 1)");
            Exec("INSERT INTO [QUICKSALESTABS] ([TABINDEX],[TABNAME]) VALUES (1, 'a')");
            Assert.Equal(42, (int)Exec("SELECT MAX(ID) FROM QUICKSALESTABS"));
            Assert.Equal(43L, Convert.ToInt64(Exec("SELECT AUTOINC_NEXT FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'QUICKSALESTABS' AND COLUMN_NAME = 'ID'")));
        }

        [Fact]
        public void TextComparesCaseInsensitively()
        {
            Exec("INSERT INTO [QUICKSALESTABS] ([TABINDEX],[TABNAME]) VALUES (1, 'Favoriler')");
            Assert.Equal(1, (int)Exec("SELECT COUNT(*) FROM QUICKSALESTABS WHERE TABNAME = @n", "@n", "FAVORILER"));
        }

        [Fact]
        public void ErrorsCarryTheNativeNumbersTheCallersTest()
        {
            Exec("SET IDENTITY_INSERT [QUICKSALESTABS] ON");
            Exec("INSERT INTO [QUICKSALESTABS] ([ID],[TABINDEX],[TABNAME]) VALUES (5, 1, 'a')");
            var dup = Assert.Throws<SqlCeException>(() => Exec("INSERT INTO [QUICKSALESTABS] ([ID],[TABINDEX],[TABNAME]) VALUES (5, 1, 'b')"));
            Assert.Equal(25016, dup.NativeError);
            var exists = Assert.Throws<SqlCeException>(() => Exec("CREATE TABLE [QUICKSALESTABS] ([ID] INT NOT NULL)"));
            Assert.Equal(2714, exists.NativeError);
        }
    }
}
