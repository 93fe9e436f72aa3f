/*
 * Base for a store-side purchase: callers fill in the order, package, type, data and prices, and
 * subclasses implement the three store calls, each returning success and passing back ids,
 * responses, logs or the expiry through out parameters.
 */
using System;
using System.Collections.Generic;
using Obravel.Purchases.Global.Common.Enums;

namespace Obravel.Purchases.Common.Models
{
    public abstract class AbstractPurchase
    {
        /// <summary>
        /// The tests reload the saved Purchase by this value after Continue.
        /// </summary>
        public long OrderId { get; set; }

        public int PackageId { get; set; }

        public PurchaseType PurchaseType { get; set; }

        public string Data { get; set; }

        public decimal Price { get; set; }

        public decimal FullPrice { get; set; }

        public abstract bool PurchaseItem(out List<string> logs, out string transactionId, out string response);

        public abstract bool FinalizeTxn(out string transactionId, out string response);

        public abstract bool SubscriptionItem(out List<string> logs, out DateTime expiredDate, out string transactionId);
    }
}
