/*
 * Loads a MediaController subclass from a named assembly and type, registers it in
 * ControllerRepository under the controller's own ID, and then forwards the remaining members to
 * that registered instance. Open must run first. Until then, and again after Close, sID has no
 * entry, so every forwarding member makes the repository throw.
 */
using System;
using System.Reflection;

namespace Obvivia.Interfaces.MediaExchange
{
	[Serializable]
	public class AddInManager : MarshalByRefObject
	{
		private string sID = string.Empty;

		/// <summary>
		/// Hooks assembly resolution to this class's assembly before any add-in is loaded, so the
		/// add-in's references to this library can be resolved.
		/// </summary>
		public AddInManager()
		{
			AssemblyResolver.SetHook( this.GetType() );
		}

		private MediaController Controller
		{
			get { return ControllerRepository.GetController( sID ); }
		}

		public void Open( string assemblyName, string typeName )
		{
			string strAssemblyTarget = typeof( MediaController ).Assembly.CodeBase;
			
			// The instance is created from the file named by assemblyName and unwrapped. The type
			// check that follows rejects anything not derived from MediaController.
			object objInstance = Activator.CreateInstanceFrom( assemblyName, typeName ).Unwrap();
			if ( !( objInstance is MediaController ) )
				throw new Exception( string.Format( "Type '{0}' is not a MediaController ({1})", objInstance.GetType().FullName, strAssemblyTarget ) );

			MediaController objTarget = (MediaController)objInstance;
			sID = objTarget.ID;
			ControllerRepository.RegisterController( sID, objTarget );
		}

		public void Close()
		{
			// Disposes the controller before removing it, because once it is unregistered the
			// Controller property can no longer find it.
			Controller.Dispose();
			ControllerRepository.UnregisterController( sID );
		}

		public string ID
		{
			get { return sID; }
		}

		public string ControllerName
		{
			get { return Controller.ControllerName; }
		}

		public string ShortName
		{
			get { return Controller.ShortName; }
		}

		public string VendorNotice
		{
			get { return Controller.VendorNotice; }
		}

		public string LicenseID
		{
			get { return Controller.LicenseID; }
		}

		public byte[] Challenge( byte[] Data )
		{
			return Controller.Challenge( Data );
		}

		public string Settings
		{
			get { return Controller.Settings; }
			set { Controller.Settings = value; }
		}

		public MediaInvokePoint[] InvokePoints
		{
			get { return Controller.InvokePoints; }
		}

		public void PostMessageToHost( MediaMessage Message )
		{
			Controller.PostMessageToHost( Message );
		}

		public MediaMessage GetMessage()
		{
			return Controller.GetMessage();
		}

		public void SendMessage( MediaMessage Target )
		{
			Controller.SendMessage( Target );
		}
	}
}
