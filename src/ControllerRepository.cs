using System;
using System.Collections.Generic;
using System.Runtime.Remoting;

namespace Obvivia.Interfaces.MediaExchange
{
	#region ControllerRepository class
	/// <summary>
	/// Registry of live controllers, keyed by controller ID, for each AppDomain. It is not
	/// synchronized.
	/// </summary>
	internal class ControllerRepository
	{
		#region private variables
		private static Dictionary<string, MediaController> lstControllers = new Dictionary<string, MediaController>();

		#endregion
		#region Public Static methods
		/// <summary>
		/// internal use only
		/// </summary>
		/// <param name="TargetID"></param>
		/// <returns></returns>
		public static MediaController GetController(string TargetID )
		{
			// Unknown IDs throw, including the empty ID that an AddInManager holds before Open.
			if ( !lstControllers.ContainsKey( TargetID ) )
				throw new Exception( "This object is not registered" );

			return lstControllers[ TargetID ];
		}
		/// <summary>
		/// internal use only
		/// </summary>
		/// <param name="TargetID"></param>
		/// <param name="Target"></param>
		public static void RegisterController( string TargetID, MediaController Target )
		{
			// Dictionary.Add throws if the ID is already registered.
			lstControllers.Add( TargetID, Target );
		}
		/// <summary>
		/// internal use only
		/// </summary>
		/// <param name="TargetID"></param>
		public static void UnregisterController( string TargetID )
		{
			// Removing an unknown ID does nothing, so calling Close more than once is allowed.
			if ( lstControllers.ContainsKey( TargetID ) )
				lstControllers.Remove( TargetID );
		}
		#endregion
	}
	#endregion
}
