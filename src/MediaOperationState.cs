namespace Obvivia.Interfaces.MediaExchange
{
	/// <summary>
	/// Enumerator detailing the various states a controller's main thread
	/// may be in.
	/// </summary>
	public enum MediaOperationState
	{/// <summary>
	 /// Thread processing for the operation has not yet started.
	 /// </summary>
		New,

		/// <summary>
		/// Operation is currently being processed.
		/// </summary>
		Running,

		/// <summary>
		/// Operation has successfully completed.
		/// </summary>
		Completed,

		/// <summary>
		/// Operation encountered an error and failed.
		/// </summary>
		Failed
	}
}
