/*
 * Status values a stored purchase moves through, plus a purchase type enum.
 */
namespace Obravel.Purchases.Global.Common.Enums
{
    public enum PurchaseStatusType
    {
        Pending,
        FinalizeTxn,
        Stopped,
        Completed
    }

    public enum PurchaseType
    {
    }
}
