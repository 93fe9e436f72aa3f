/*
 * EF6 context over MySQL with purchase and subscription tables, using the PurchaseContext
 * connection string. The attribute attaches PurchaseConfiguration, which registers its own
 * migration-history context for the MySQL provider.
 */
using System.Data.Common;
using System.Data.Entity;
using MySql.Data.Entity;
using Obravel.Purchases.DAL.Models;

namespace Obravel.Purchases.DAL
{
    [DbConfigurationType(typeof(PurchaseConfiguration))]
    public class PurchaseContext : DbContext, IDbContext
    {
        /// <summary>
        /// The "name=" form makes EF require a connection string with this name in the
        /// configuration file, and it throws if none is found.
        /// </summary>
        public PurchaseContext()
            : base("name=PurchaseContext")
        {
        }

        public DbSet<Purchase> Purchases { get; set; }

        public DbSet<SubsriptionPurchase> SubsriptionPurchases { get; set; }
    }

    // No NATIONAL strings in the history table: MariaDB makes them utf8mb3, which MySql.Data 6.9 can't read.
    public class PurchaseConfiguration : MySqlEFConfiguration
    {
        public PurchaseConfiguration()
        {
            // The factory runs for each connection and schema that EF uses for migration history.
            SetHistoryContext(MySqlProviderInvariantName.ProviderName, (connection, schema) => new PurchaseHistoryContext(connection, schema));
        }
    }

    public class PurchaseHistoryContext : MySqlHistoryContext
    {
        public PurchaseHistoryContext(DbConnection connection, string schema)
            : base(connection, schema)
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            // This runs after the base mapping, so it overrides the string column settings for
            // every property of the history table.
            modelBuilder.Properties<string>().Configure(p => p.IsUnicode(false));
        }
    }
}
