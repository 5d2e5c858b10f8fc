namespace Source.Core.WebServices
{
    /// <summary>
    /// Platform codes the backend gives a store purchase it refuses.
    /// </summary>
    public enum RetailerErrorCodes
    {
        ReceiptBelongsToAnotherUser = 2001
    }
}
