/*
 * Declares a callback signature that receives the PurchaseFailState of a failed purchase.
 */
namespace Source.Core.Purchasing
{
    public delegate void PurchaseFailedHandler(PurchaseFailState failState);
}
