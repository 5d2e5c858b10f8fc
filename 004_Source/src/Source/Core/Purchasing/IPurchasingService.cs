/*
 * Declares purchasing by integer product ID, with an initialized flag, plus the reasons a purchase
 * can fail.
 */
using Source.Core.WebServices.Data;

namespace Source.Core.Purchasing
{
    public interface IPurchasingService
    {
        bool IsInitialized { get; }
        void Purchase(int productID);
    }

    /// <summary>
    /// Implicit values run from PurchasingUnavailable = 0 to ReceiptBelongsToOtherUser = 12, so an
    /// unset value reads as PurchasingUnavailable.
    /// </summary>
    public enum PurchaseFailState : int
    {
        PurchasingUnavailable,
        ExistingPurchasePending,
        ProductUnavailable,
        SignatureInvalid,
        UserCancelled,
        PaymentDeclined,
        DuplicateTransaction,
        Unknown,
        PurchasingServiceNotInitialized,
        InitializationError,
        VerificationError,
        RedemptionError,
        ReceiptBelongsToOtherUser
    }
}
