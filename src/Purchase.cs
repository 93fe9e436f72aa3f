/*
 * Stored purchase row: the user, the store's transaction id and response, the status, the package
 * and the prices. The tests expect Response to hold store responses joined by a blank line, for
 * example "A\r\n\r\nB".
 */
using Obravel.Purchases.Global.Common.Enums;

namespace Obravel.Purchases.DAL.Models
{
    public class Purchase
    {
        public long Id { get; set; }

        public long UserId { get; set; }

        public string TransactionId { get; set; }

        public string Response { get; set; }

        public PurchaseStatusType Status { get; set; }

        public short Type { get; set; }

        public string Data { get; set; }

        public int PackageId { get; set; }

        public string Currency { get; set; }

        public decimal Price { get; set; }

        public decimal FullPrice { get; set; }
    }
}
