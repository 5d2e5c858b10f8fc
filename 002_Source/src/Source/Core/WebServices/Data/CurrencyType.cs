namespace Source.Core.WebServices.Data
{
    /// <summary>
    /// Invalid is -1 so that gold takes the zero value. The lowercase names likely match the
    /// backend's strings.
    /// </summary>
    public enum CurrencyType
    {
        Invalid = -1,
        gold = 0,
        paragon = 1,
    }
}
