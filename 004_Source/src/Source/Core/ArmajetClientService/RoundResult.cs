/*
 * Outcome of a round; Invalid comes first, so a default value reads as Invalid.
 */
namespace Source.Core.ArmajetClientService
{
    public enum RoundResult
    {
        Invalid,
        Won,
        Lost,
        Tied
    }
}
