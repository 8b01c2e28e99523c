using System;

namespace Obvivia.Interfaces.MediaExchange
{
	/// <summary>
	/// Implemented by add-ins to upload a single stream. FormUpload calls it once per stream on its
	/// worker thread.
	/// </summary>
	public interface IMediaUploader
	{
		/// <summary>
		/// Handles uploading a media stream to a service.  Note: This method 
		/// should not be called in the context of the main thread on the host
		/// application.
		/// </summary>
		/// <param name="Target"></param>
		void Upload( MediaStream Target );

		/// <summary>
		/// Handles logging the error of an upload
		/// </summary>
		/// <param name="ex"></param>
		void LogError( Exception ex );
	}
}
