/*
 * Builds a Purchase from the given values and adds it to the context's Purchase set, so callers
 * control when it is saved.
 */
using Obravel.Purchases.DAL.Models;
using Obravel.Purchases.Global.Common.Enums;

namespace Obravel.Purchases.DAL.Services
{
    public static class PurchaseService
    {
        /// <summary>
        /// Adds the purchase to the context, unsaved.
        /// </summary>
        public static Purchase Create(IDbContext context, long userId, string transactionId, string response, PurchaseStatusType status, short type, string data, int packageId, string currency, decimal price, decimal fullPrice)
        {
            var purchase = new Purchase
            {
                UserId = userId,
                TransactionId = transactionId,
                Response = response,
                Status = status,
                Type = type,
                Data = data,
                PackageId = packageId,
                Currency = currency,
                Price = price,
                FullPrice = fullPrice
            };
            // Add returns the same instance; its Id stays 0 until the caller's SaveChanges stores
            // the row and reads back the generated key.
            return context.Set<Purchase>().Add(purchase);
        }
    }
}
