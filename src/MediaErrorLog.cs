using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Obvivia.Interfaces.MediaExchange
{
	/// <summary>
	/// Container helper class for errors that occur in our code.  Errors are
	/// collected here and can be released to the caller after executing your code:
	/// Exception[] arrErrors = MediaErrorLog.Release();
	/// </summary>
	public class MediaErrorLog
	{
		/// <summary>
		/// Shared by every caller in the AppDomain and not synchronized, so logging from several
		/// threads at once needs outside locking.
		/// </summary>
		private static List<Exception> lstLog = new List<Exception>();

		/// <summary>
		/// Logs the details of an exception without issuing alerts.
		/// </summary>
		/// <param name="ex"></param>
		public static void Log( Exception ex )
		{
			lstLog.Add( ex );
		}

		/// <summary>
		/// Logs the details of an error by issuing alerts to the user.
		/// </summary>
		/// <param name="ex"></param>
		public static void Show( Exception ex )
		{
			// The message box blocks until the user dismisses it, so the exception is only
			// recorded after that.
			MessageBox.Show( ex.Message );			
			lstLog.Add( ex );
		}

		/// <summary>
		/// Releases contained exceptions to the caller and clears the log.
		/// </summary>
		/// <returns></returns>
		public static Exception[] Release()
		{
			// Copying before clearing hands the caller a snapshot that later logging cannot
			// change; an empty log yields an empty array.
			Exception[] arrErrors = lstLog.ToArray();
			lstLog.Clear();
			return arrErrors;
		}
	}
}
