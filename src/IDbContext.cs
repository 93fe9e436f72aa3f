/*
 * Lets services reach an entity set without depending on PurchaseContext itself.
 */
using System.Data.Entity;

namespace Obravel.Purchases.DAL
{
    public interface IDbContext
    {
        DbSet<TEntity> Set<TEntity>() where TEntity : class;
    }
}
