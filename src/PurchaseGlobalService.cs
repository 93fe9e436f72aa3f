/*
 * Drives a store purchase through its states until its resources are granted. When no purchase
 * record exists, the item is bought through the abstract purchase, and a record is created with
 * FinalizeTxn status and saved. The caller's buy delegate then grants the resources and the status
 * becomes Completed. A Pending record has its resources granted and its transaction finalized
 * before it completes, while Stopped and Completed records are rejected with an exception.
 * Subscription checks either remove an expired subscription or update its stored expiry, and
 * neither they nor the status changes in Continue call SaveChanges.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using Obravel.Logger;
using Obravel.Purchases.Common.Models;
using Obravel.Purchases.DAL;
using Obravel.Purchases.DAL.Models;
using Obravel.Purchases.DAL.Services;
using Obravel.Purchases.Global.Common.Enums;
using Obravel.Common;

namespace Obravel.Purchases.Logic.GlobalServices
{
    public static class PurchaseGlobalService
    {
        /// <summary>
        /// Continues the specified purchase.
        /// </summary>
        /// <param name="purchase">The purchase.</param>
        /// <param name="userId">The user id.</param>
        /// <param name="abstractPurchase">The abstract purchase.</param>
        /// <param name="entity">The entity.</param>
        /// <returns>
        ///   <c>true</c> if success; otherwise, <c>false</c>
        /// </returns>
        /// <exception cref="System.Exception">Purchase error, incorrect purchase status.</exception>
        public static bool Continue(ref Purchase purchase, long userId, AbstractPurchase abstractPurchase, PurchaseContext entity, Func<bool> buy)
        {
            // Replaced by the out list from ContinueFromStart when purchase is null; otherwise it
            // stays empty and unused.
            var logs = new List<string>();

            if (purchase == null)
            {
                // On success, purchase holds a new record with FinalizeTxn status, so the switch
                // below takes the FinalizeTxn branch and does not finalize the transaction a
                // second time.
                if (!ContinueFromStart(ref purchase, userId, abstractPurchase, entity, out logs))
                {
                    // Here purchase is still null, because ContinueFromStart returns before
                    // assigning it, so the status placeholder formats as empty and the store logs
                    // are appended one per line.
                    throw new Exception(string.Format("Purchase {1} error, incorrect purchase status {0}. {2}", purchase != null ? (object)purchase.Status : null, abstractPurchase.PurchaseType, logs != null ? string.Join("\n", logs) : string.Empty));
                }

                if (logs != null && Log.ShouldLog(LogLevel.Info))
                {
                    Log.i(string.Join("\n", logs));
                }
            }

            // The record id is copied to OrderId before buy or FinalizeTxn run.
            abstractPurchase.OrderId = purchase.Id;
            switch (purchase.Status)
            {
                // Resources are granted before the transaction is finalized. If finalizing fails,
                // the grant has already happened and the exception leaves the status at Pending.
                case PurchaseStatusType.Pending:
                if (!buy())
                    {
                        throw new Exception(string.Format("Purchase {1} error. Cannot Buy(). For status={3}, failed to add resources for package id={0}, user={2}.", abstractPurchase.PackageId, abstractPurchase.PurchaseType, userId, purchase.Status));
                    }

                    string txnId;
                    string response;
                    if (!abstractPurchase.FinalizeTxn(out txnId, out response))
                    {
                        throw new Exception(string.Format("Purchase {1} error. Cannot FinalizeTxn(). For status={3}, failed to add resources for package id={0}, user={2}.", abstractPurchase.PackageId, abstractPurchase.PurchaseType, userId, purchase.Status));
                    }

                Log.w("Buy resourcePackage={0} on status={1}, transactionId={2}", abstractPurchase.PackageId, purchase.Status, txnId);
                purchase.Status = PurchaseStatusType.Completed;
                // The new response is appended after a blank line, so "A" followed by "B" is
                // stored as "A\r\n\r\nB".
                purchase.Response = string.IsNullOrEmpty(purchase.Response) ? response : (purchase.Response + "\r\n\r\n" + response);

                    return true;

                // PurchaseItem already returned the transaction, so this branch only grants
                // resources and keeps the stored Response unchanged.
                case PurchaseStatusType.FinalizeTxn:
                    if (!buy())
                    {
                        throw new Exception(string.Format("Purchase {1} error. Cannot Buy(). For status={3}, failed to add resources for package id={0}, user={2}.", abstractPurchase.PackageId, abstractPurchase.PurchaseType, userId, purchase.Status));
                    }

                    Log.w("Buy resourcePackage={0} on status={1}", abstractPurchase.PackageId, purchase.Status);
                    purchase.Status = PurchaseStatusType.Completed;
                    return true;

                // Both terminal statuses throw, so this method never calls buy twice for the same
                // record.
                case PurchaseStatusType.Stopped:
                    throw new Exception(string.Format("Purchase {1} error, incorrect purchase status {0}.", purchase.Status, abstractPurchase.PurchaseType));
                case PurchaseStatusType.Completed:
                    throw new Exception(string.Format("Purchase {1} error, incorrect purchase status {0}.", purchase.Status, abstractPurchase.PurchaseType));
                // Reached only by status values not named above.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// If PurchaseItem fails, purchase is left untouched and nothing is saved. On success the
        /// record is saved at once, so it persists even if a later buy step throws.
        /// </summary>
        public static bool ContinueFromStart(ref Purchase purchase, long userId, AbstractPurchase abstractPurchase, PurchaseContext context, out List<string> logs)
        {
            string transactionId;
            string response;
            if (abstractPurchase.PurchaseItem(out logs, out transactionId, out response) == false)
            {
                return false;
            }

            purchase = Create(userId, abstractPurchase, transactionId, response, context);
            context.SaveChanges();
            return true;
        }

        public static bool VerifySubscription(SubsriptionPurchase subsriptionPurchase, AbstractPurchase abstractPurchase, PurchaseContext context, out DateTime expiredDate, out List<string> logs)
        {
            string txnId;
            if (abstractPurchase.SubscriptionItem(out logs, out expiredDate, out txnId) == false)
            {
                return false;
            }

            // Compared against UtcNow, so an expiry equal to the current instant still counts as
            // active.
            if (expiredDate < DateTime.UtcNow)
            {
                // This only marks the subscription as deleted in the context, and the row goes
                // when the context is saved.
                context.SubsriptionPurchases.Remove(subsriptionPurchase);
            }
            else
            {
                // Converted to seconds since the CustomDate reference date, and assigned only when
                // it differs from the stored value.
                var secondsSinceReferenceDate = CustomDate.SecondsSinceReferenceDate(expiredDate);
                if (subsriptionPurchase.ExpiredAt != secondsSinceReferenceDate)
                {
                    subsriptionPurchase.ExpiredAt = secondsSinceReferenceDate;
                }
            }

            return true;
        }

        /// <summary>
        /// Records the new purchase with FinalizeTxn status, along with the abstract purchase's
        /// type, data, package, price and full price.
        /// </summary>
        private static Purchase Create(long userId, AbstractPurchase abstractPurchase, string transactionId, string response, IDbContext context)
        {
            return PurchaseService.Create(context, userId, transactionId, response, PurchaseStatusType.FinalizeTxn, (short)abstractPurchase.PurchaseType, abstractPurchase.Data,
                abstractPurchase.PackageId, string.Empty, abstractPurchase.Price, abstractPurchase.FullPrice);
        }
    }
}
