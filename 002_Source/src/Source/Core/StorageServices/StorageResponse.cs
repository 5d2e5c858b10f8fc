namespace Source.Core.StorageServices
{
	/// <summary>
	/// Represents a response to a storage operation
	/// </summary>
	public struct StorageResponse
	{
		/// <summary>
		/// Fields are set only in the constructor, so a response never changes after creation;
		/// default(StorageResponse) leaves both strings null.
		/// </summary>
		private StatusCode _code;

		private string _message;

		private string _path;

		/// <summary>
		/// Gets the static status code
		/// </summary>
		/// <value>The code.</value>
		public StatusCode Code
		{
			get
			{
				return _code;
			}
		}

		/// <summary>
		/// Gets the response message
		/// </summary>
		/// <value>The message.</value>
		public string Message
		{
			get
			{
				return _message;
			}
		}

		/// <summary>
		/// Gets the path where new document is located after a save operation (if supported)
		/// </summary>
		/// <value>The path.</value>
		public string Path
		{
			get
			{
				return _path;
			}
		}

		/// <summary>
		/// Shorter constructors pass string.Empty, not null, for a missing message or path.
		/// </summary>
		public StorageResponse(StatusCode code)
			: this(code, string.Empty, string.Empty)
		{
		}

		public StorageResponse(StatusCode code, string message)
			: this(code, message, string.Empty)
		{
		}

		/// <summary>
		/// Message and path are stored as passed; null is kept if given.
		/// </summary>
		public StorageResponse(StatusCode code, string message, string path)
		{
			_code = code;
			_message = message;
			_path = path;
		}

		public override string ToString()
		{
			// Null message or path print as empty text in the interpolated string.
			return $"Code: {Code} Message: {Message} Path: {Path}";
		}
	}
}
