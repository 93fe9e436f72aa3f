/*
 * Command-line runner that opens a PurchaseContext and either continues a purchase for a user and
 * package through PurchaseGlobalService.Continue, or verifies a stored subscription through
 * VerifySubscription, always against UnpaidStore. Each command saves the context and then prints
 * the outcome. The exit code is 0 after a handled command, 1 after any exception with only its
 * message printed, and 2 with the usage text when the arguments match neither form.
 */
using System;
using System.Data.Entity;
using Obravel.Purchases.DAL;
using Obravel.Purchases.Logic.GlobalServices;
using Obravel.Purchases.Stubs;

namespace Obravel.Purchases.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            try
            {
                using (var context = new PurchaseContext())
                {
                    // Accepts "continue <userId> <packageId> [<purchaseId>]"; for example
                    // "continue 42 7" starts with no stored purchase, and "continue 42 7 15" loads
                    // purchase 15 first, where Find gives null for an unknown id.
                    if ((args.Length == 3 || args.Length == 4) && args[0] == "continue")
                    {
                        var purchase = args.Length == 4 ? context.Purchases.Find(long.Parse(args[3])) : null;
                        var store = new UnpaidStore { PackageId = int.Parse(args[2]) };
                        // The purchase is passed by ref, so Continue can assign the record it
                        // works on; the lambda is the grant callback, and here it only prints and
                        // reports success.
                        PurchaseGlobalService.Continue(ref purchase, long.Parse(args[1]), store, context, () =>
                        {
                            Console.WriteLine("Granted package {0} to user {1}", store.PackageId, args[1]);
                            return true;
                        });
                        // Changes that Continue makes in the context are written only here; if
                        // purchase is still null afterwards, the next line throws and the catch
                        // returns 1.
                        context.SaveChanges();
                        Console.WriteLine("Purchase {0}: {1}", purchase.Id, purchase.Status);
                        return 0;
                    }

                    if (args.Length == 2 && args[0] == "verify")
                    {
                        var subscription = context.SubsriptionPurchases.Find(long.Parse(args[1]));
                        var verified = PurchaseGlobalService.VerifySubscription(subscription, new UnpaidStore(), context, out _, out var logs);
                        context.SaveChanges();
                        // In EF6, an entity deleted by SaveChanges becomes Detached, so that state
                        // is read as the row having been removed.
                        var row = context.Entry(subscription).State == EntityState.Detached ? "Removed" : "ExpiredAt: " + subscription.ExpiredAt;
                        Console.WriteLine("Verified: {0}\n{1}\n{2}", verified, string.Join("\n", logs), row);
                        return 0;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return 1;
            }

            Console.WriteLine("Usage: Example.exe continue <userId> <packageId> [<purchaseId>] | verify <subscriptionId>");
            return 2;
        }
    }
}
