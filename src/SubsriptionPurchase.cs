/*
 * Stored subscription whose expiry is in seconds since CustomDate's reference date, as the tests
 * expect.
 */
namespace Obravel.Purchases.DAL.Models
{
    public class SubsriptionPurchase
    {
        public long Id { get; set; }

        public long ExpiredAt { get; set; }
    }
}
