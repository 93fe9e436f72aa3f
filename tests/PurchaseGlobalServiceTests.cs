/*
 * xUnit tests that run PurchaseGlobalService against a real PurchaseContext database, using
 * PaidStore as a store double whose answer and expiry are set per test. Each helper first saves
 * any seeded row, then runs the service on the same context and saves again. It then reloads the
 * row through a fresh context, so the assertions see only what reached the database. Rows are tied
 * to a user id built from clock ticks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obravel.Purchases.Common.Models;
using Obravel.Purchases.DAL;
using Obravel.Purchases.DAL.Models;
using Obravel.Purchases.Global.Common.Enums;
using Obravel.Purchases.Logic.GlobalServices;
using Xunit;
using static Obravel.Purchases.Global.Common.Enums.PurchaseStatusType;

namespace Obravel.Purchases.Tests
{
    // The paid store double: nothing outside the tests answers paid.
    public class PaidStore : AbstractPurchase
    {
        /// <summary>
        /// A single Paid flag sets the result of all three store calls, and SubscriptionItem
        /// returns Expiry as the expiry date.
        /// </summary>
        public bool Paid = true;
        public DateTime Expiry;

        public override bool PurchaseItem(out List<string> logs, out string transactionId, out string response)
        {
            logs = new List<string> { "store {" + PackageId + "}" };
            transactionId = response = "item";
            return Paid;
        }

        public override bool FinalizeTxn(out string transactionId, out string response)
        {
            transactionId = response = "B";
            return Paid;
        }

        public override bool SubscriptionItem(out List<string> logs, out DateTime expiredDate, out string transactionId)
        {
            logs = null;
            expiredDate = Expiry;
            transactionId = "S";
            return Paid;
        }
    }

    public class PurchaseGlobalServiceTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own tick-based user
        /// and does not see rows left by other tests.
        /// </summary>
        private readonly long user = DateTime.UtcNow.Ticks;

        // Continues a stored purchase (null status: a new one), saves and reloads it.
        private Purchase Continue(PurchaseStatusType? status, PaidStore store, Func<bool> buy, out Exception error)
        {
            using (var context = new PurchaseContext())
            {
                // A null status seeds nothing, so Continue starts from a null purchase; otherwise
                // it seeds a row with Response "A" and saves it, so the row has an Id.
                var purchase = status == null ? null : context.Purchases.Add(new Purchase { Status = status.Value, Response = "A" });
                context.SaveChanges();
                // Record.Exception catches the throw, so the second SaveChanges still runs and the
                // test can check both the error and whatever was stored.
                error = Record.Exception(() => PurchaseGlobalService.Continue(ref purchase, user, store, context, buy));
                context.SaveChanges();
            }

            // Find(0) gives null, so this returns null when Continue never set OrderId to a saved
            // row.
            return new PurchaseContext().Purchases.Find(store.OrderId);
        }

        [Fact]
        public void BuysNewItem_RecordedBeforeTheGrantAndLogged()
        {
            var store = new PaidStore { PackageId = 7, Price = 1.5m, FullPrice = 2m };
            var log = Console.Error;
            var output = new StringWriter();
            // Standard error is redirected to capture the Log output, and it is restored before
            // the assertions.
            Console.SetError(output);
            // The callback reads the row through a separate context, so it returns true only if
            // the purchase was already saved with status FinalizeTxn before the grant.
            var stored = Continue(null, store, () => new PurchaseContext().Purchases.Find(store.OrderId).Status == FinalizeTxn, out var error);
            Console.SetError(log);
            Assert.Null(error);
            // The values are compared as object arrays, so the boxed types must match too: user is
            // a long, 7 an int, and the prices decimals.
            Assert.Equal(new object[] { Completed, user, 7, 1.5m, 2m, "item" }, new object[] { stored.Status, stored.UserId, stored.PackageId, stored.Price, stored.FullPrice, stored.Response });
            Assert.Contains("[Info] store {7}", output.ToString());
            Assert.Contains("[Warning] Buy resourcePackage=7", output.ToString());
        }

        [Fact]
        public void StoreRefuses_NothingSavedAndTheStoreLogsReported()
        {
            // When the store refuses, no purchase row should exist, and the exception message
            // should carry the store's log line.
            Assert.Null(Continue(null, new PaidStore { PackageId = 5, Paid = false }, () => true, out var error));
            Assert.Contains("store {5}", error.Message);
            Assert.False(new PurchaseContext().Purchases.Any(p => p.UserId == user));
        }

        [Theory]
        [InlineData(Pending, true, true, Completed, "A\r\n\r\nB")]
        [InlineData(FinalizeTxn, true, true, Completed, "A")]
        [InlineData(FinalizeTxn, false, true, FinalizeTxn, "Cannot Buy()")]
        [InlineData(Pending, true, false, Pending, "Cannot FinalizeTxn()")]
        [InlineData(Stopped, true, true, Stopped, "status Stopped.")]
        [InlineData(Completed, true, true, Completed, "status Completed.")]
        public void ContinuesStoredPurchase(PurchaseStatusType status, bool buys, bool paid, PurchaseStatusType expected, string text)
        {
            var granted = false;
            // The callback records that the grant was attempted and then returns the case's buys
            // value.
            var stored = Continue(status, new PaidStore { Paid = paid }, () => (granted = true) && buys, out var error);
            Assert.Equal(expected, stored.Status);
            Assert.Equal(!text.StartsWith("status"), granted);
            // With an error this compares text with itself, and the next line checks the message
            // instead; without an error it checks the stored Response.
            Assert.Equal(text, error == null ? stored.Response : text);
            Assert.Contains(text, error?.Message ?? text);
        }

        private static SubsriptionPurchase Verify(bool paid, DateTime expiry, bool result)
        {
            // Seeding ExpiredAt as 1 makes a row that was left unchanged easy to recognise.
            var row = new SubsriptionPurchase { ExpiredAt = 1 };
            using (var context = new PurchaseContext())
            {
                context.SubsriptionPurchases.Add(row);
                context.SaveChanges();
                Assert.Equal(result, PurchaseGlobalService.VerifySubscription(row, new PaidStore { Paid = paid, Expiry = expiry }, context, out _, out _));
                context.SaveChanges();
            }

            return new PurchaseContext().SubsriptionPurchases.Find(row.Id);
        }

        [Fact]
        public void VerifySubscription_RemovesExpiredUpdatesActiveLeavesFailed()
        {
            // An expired date should delete the row, so Find gives null; a paid expiry in 2030
            // should store 915148800, which is 29 years with 7 leap days, or 10592 days × 86400
            // seconds; and a refusal should keep 1.
            Assert.Null(Verify(true, DateTime.UtcNow.AddDays(-1), true));
            Assert.Equal(915148800L, Verify(true, new DateTime(2030, 1, 1, 0, 0, 0, DateTimeKind.Utc), true).ExpiredAt);
            Assert.Equal(1L, Verify(false, DateTime.UtcNow.AddDays(1), false).ExpiredAt);
        }
    }
}
