using SYBEVAN.WebServices.Data;

namespace NorviRio.Core
{
	/// <summary>
	/// A player's progress on one of their directives during the round. DirectiveID -1 marks an
	/// unused slot.
	/// </summary>
	public struct RoundDirectiveProgress
	{
		public int DirectiveID;
		public int RequirementID;
		public DirectiveArchetype Archetype;
		public DirectiveSubtype Subtype;
		public int Progress;
	}
}
