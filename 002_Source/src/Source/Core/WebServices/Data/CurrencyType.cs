/*
 * Currency kinds numbered from Gold at 0, with Invalid at -1.
 */
namespace Source.Core.WebServices.Data
{
    public enum CurrencyType
    {
        Invalid = -1,
        Gold = 0,
        Paragon = 1,
        Credits = 2,
        GC = 3,
        Gems = 4,
    }
}
