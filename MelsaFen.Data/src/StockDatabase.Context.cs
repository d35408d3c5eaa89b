/*
 * Entity Framework 6 context that exposes every entity class above as a DbSet, so queries and
 * saves go through one instance. The model is database-first: the connection string named in the
 * constructor must supply the mapping metadata. Building the model from code conventions is
 * blocked on purpose. Changes tracked on these sets are written only when SaveChanges is called on
 * the context.
 */
namespace MelsaFen.Data.utils
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    
    public partial class StockDatabaseEntities : DbContext
    {
        /// <summary>
        /// The "name=" form makes EF read the connection string of that name from the application
        /// configuration and fail if no such entry exists, instead of treating the text as a
        /// database name.
        /// </summary>
        public StockDatabaseEntities()
            : base("name=StockDatabaseEntities")
        {
        }
    
        /// <summary>
        /// Throwing here stops EF from building the model by Code First conventions. The mapping
        /// must come from the database-first model metadata named in the connection string, so a
        /// new entity or column needs that model updated, not just a new class or property.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            throw new UnintentionalCodeFirstException();
        }
    
        /// <summary>
        /// Each set is virtual, so a subclass can replace it; classes with no set here cannot be
        /// queried through this context.
        /// </summary>
        public virtual DbSet<ACCOUNTHISTORY> ACCOUNTHISTORY { get; set; }
        public virtual DbSet<ACCOUNTS> ACCOUNTS { get; set; }
        public virtual DbSet<BARCODETEXTHISTORY> BARCODETEXTHISTORY { get; set; }
        public virtual DbSet<BARCODEVALUEHISTORY> BARCODEVALUEHISTORY { get; set; }
        public virtual DbSet<BRANDDIMENSION> BRANDDIMENSION { get; set; }
        public virtual DbSet<CATDIMENSION> CATDIMENSION { get; set; }
        public virtual DbSet<COMPANY> COMPANY { get; set; }
        public virtual DbSet<LOG> LOG { get; set; }
        public virtual DbSet<SETTINGS> SETTINGS { get; set; }
        public virtual DbSet<SUBCATDIMENSION> SUBCATDIMENSION { get; set; }
        public virtual DbSet<UNITDIMENSION> UNITDIMENSION { get; set; }
        public virtual DbSet<USER> USER { get; set; }
        public virtual DbSet<PAYMENTHISTORY> PAYMENTHISTORY { get; set; }
        public virtual DbSet<SALESFACT> SALESFACT { get; set; }
        public virtual DbSet<DELETEDSALESFACT> DELETEDSALESFACT { get; set; }
        public virtual DbSet<INVOICEDETAILS> INVOICEDETAILS { get; set; }
        public virtual DbSet<INVOICES> INVOICES { get; set; }
        public virtual DbSet<BARCODEDIMENSION> BARCODEDIMENSION { get; set; }
        public virtual DbSet<ORDERPROVIDER> ORDERPROVIDER { get; set; }
        public virtual DbSet<ORDERPROVIDERPRODUCTS> ORDERPROVIDERPRODUCTS { get; set; }
        public virtual DbSet<ORDERPROVIDERBARCODES> ORDERPROVIDERBARCODES { get; set; }
        public virtual DbSet<ORDER> ORDER { get; set; }
        public virtual DbSet<ORDERPRODUCT> ORDERPRODUCT { get; set; }
        public virtual DbSet<ORDERSTATUSTRACK> ORDERSTATUSTRACK { get; set; }
        public virtual DbSet<API_CALL_META> API_CALL_META { get; set; }
        public virtual DbSet<API_CALL_LOG> API_CALL_LOG { get; set; }
        public virtual DbSet<BARCODEMATCHOCTOPUS> BARCODEMATCHOCTOPUS { get; set; }
        public virtual DbSet<QUICKSALESTABS> QUICKSALESTABS { get; set; }
    }
}
