/*
 * Declares a callback signature with no parameters, for a successful purchase.
 */
namespace Source.Core.Purchasing
{
    public delegate void PurchaseSuccessfulHandler();
}
