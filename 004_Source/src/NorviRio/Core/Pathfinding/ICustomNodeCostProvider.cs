namespace NorviRio.Core.Pathfinding
{
	/// <summary>
	/// Adds a cost of its own to entering a node, on top of the distance travelled.
	/// </summary>
	public interface ICustomNodeCostProvider
	{
		float CalculateNodeCost(GraphNode node);
	}
}
