/*
 * Declares an empty sealed class that has no members and carries no data.
 */
namespace Source.Core.WebServices.Data
{
    public sealed class BlueprintCost
    {
    }
}
