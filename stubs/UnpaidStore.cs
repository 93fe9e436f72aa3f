// Stand-in for the app store, a billing service not rebuilt here: it always answers unpaid.
using System;
using System.Collections.Generic;
using Obravel.Purchases.Common.Models;

namespace Obravel.Purchases.Stubs
{
    public class UnpaidStore : AbstractPurchase
    {
        public override bool PurchaseItem(out List<string> logs, out string transactionId, out string response)
        {
            logs = new List<string> { "Store stand-in: package " + PackageId + " is unpaid." };
            transactionId = response = null;
            return false;
        }

        public override bool FinalizeTxn(out string transactionId, out string response)
        {
            transactionId = response = null;
            return false;
        }

        public override bool SubscriptionItem(out List<string> logs, out DateTime expiredDate, out string transactionId)
        {
            logs = new List<string> { "Store stand-in: the subscription is unpaid." };
            expiredDate = default;
            transactionId = null;
            return false;
        }
    }
}
