namespace SYBEVAN.DependencyInjection.Exceptions
{
	using System;
	using Context;

	/// <summary>
	/// Is thrown if a ProjectContext is trying to Inject into the Scene container.
	/// </summary>
	public sealed class BadPracticeException : Exception
	{
		/// <summary>
		/// Used to reject scene-level injection from the project context.
		/// </summary>
		public BadPracticeException(string message) : base(message)
		{
			// Do Nothing
		}
	}

	/// <summary>
	/// Is thrown when the Bind system encounters a type mismatch.
	/// </summary>
	public sealed class TypeMismatchException : Exception
	{
		/// <summary>
		/// BindCondition.GetArgument throws this when an argument does not match the parameter
		/// type.
		/// </summary>
		public TypeMismatchException(string message) : base(message)
		{
			// Do Nothing
		}
	}
}
