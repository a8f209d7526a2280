namespace ICloudRecovery.Service.Message
{
	/// <summary>
	/// Message event in async mode
	/// </summary>
	public interface IAsyncEvent
	{
		/// <summary>
		/// Subscribe and Unsubscribe are meant to be called as a pair.
		/// </summary>
		void Subscribe();

		void Unsubscribe();
	}
}
