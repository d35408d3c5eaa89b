namespace MelsaFen.Data.utils
{
    using System.Data.Common;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Data.SQLite;

    /// <summary>
    /// Found by EF next to StockDatabaseEntities. The SQLite connection carries no provider
    /// factory of its own, so EF is told which factory belongs to it; every other connection
    /// (the EntityConnection included) keeps the framework's answer.
    /// </summary>
    public class StockDatabaseConfiguration : DbConfiguration
    {
        public StockDatabaseConfiguration()
        {
            SetProviderFactoryResolver(new SQLiteFactoryResolver());
        }

        private sealed class SQLiteFactoryResolver : IDbProviderFactoryResolver
        {
            public DbProviderFactory ResolveProviderFactory(DbConnection connection)
            {
                return connection is SQLiteConnection ? SQLiteFactory.Instance : DbProviderFactories.GetFactory(connection);
            }
        }
    }
}
