/*
 * Provides the controller and operation that the host tests load into the add-in domain. The
 * invoke point ID in each request selects what the operation does: fail, hang, show a form, fetch
 * streams or just echo. Only "echo" is advertised, but any ID except "none" gets an operation.
 * Progress is reported to the host as text through PostMessageToHost, and the tests read that text
 * back as LogError messages.
 */
using System;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Obvivia.Interfaces.MediaExchange;

namespace MediaExchange.Tests
{
	/// <summary>
	/// The tests' add-in: each invoke point ID picks what its operation does.
	/// </summary>
	public class TestController : MediaController
	{
		private string sSettings = string.Empty;

		public override string ControllerName { get { return "Echo"; } }
		public override string ShortName { get { return "E"; } }
		public override string VendorNotice { get { return "Test vendor"; } }
		public override string LicenseID { get { return "test-id"; } }
		/// <summary>
		/// The challenge test hashes this value together with LicenseID and the challenge data.
		/// </summary>
		protected override string LicenseSecret { get { return "test-secret"; } }

		public override string Settings
		{
			get { return sSettings; }
			set { sSettings = value; }
		}

		public override MediaInvokePoint[] InvokePoints
		{
			get { return new MediaInvokePoint[] { new MediaInvokePoint( "echo" ) }; }
		}

		protected override void OnApplicationStart()
		{
			// The tests expect this text as a LogError message after they send ApplicationStart.
			PostMessageToHost( "started", false );
		}

		protected override void OnApplicationEnd()
		{
			PostMessageToHost( "ended", false );
		}

		protected override MediaOperation CreateInvokeHandler( InvokeRequestMessage Message )
		{
			// Returning null makes the host's SendMessage throw "Invoke request 'none' failed",
			// prefixed with the short name.
			if ( Message.InvokePoint == "none" )
				return null;
			return new TestOperation( this, Message );
		}
	}

	/// <summary>
	/// A controller that overrides nothing.
	/// </summary>
	public class BareController : MediaController
	{
	}

	/// <summary>
	/// Runs on its own thread, which the tests expect to be STA. The request's streams are returned
	/// as the results, after each has been tagged with that thread's apartment.
	/// </summary>
	public class TestOperation : MediaOperation
	{
		private InvokeRequestMessage msgRequest;
		private Form formMain = null;
		private Form formShown = null;

		public TestOperation( MediaController Host, InvokeRequestMessage Message )
			: base( Host, Message.OperationID )
		{
			msgRequest = Message;
		}

		public override void Show()
		{
			HelperShowForm( formShown );
			// Label is added first and the inner form second, so a reported index of 0 means the
			// inner form moved ahead of the label.
			controller.PostMessageToHost( "front " + formMain.Controls.GetChildIndex( formShown ), false );
		}

		protected override void OnCancel()
		{
			controller.PostMessageToHost( "cancel", false );
			// For "form" this ends Application.Run, so DoWork returns normally and the operation
			// still completes successfully.
			HelperCloseForm( formMain );
		}

		protected override void DoWork()
		{
			switch ( msgRequest.InvokePoint )
			{
				case "fail":
					throw new Exception( "broken" );

				case "hang":
					// Only a cancel from the host ends this case.
					Thread.Sleep( Timeout.Infinite );
					break;

				case "form":
					// The form shown is an inner one, so that bringing it to the front shows in
					// its parent's z-order.
					formMain = new Form();
					formMain.Controls.Add( new Label() );
					formShown = new Form { TopLevel = false, Visible = true };
					formMain.Controls.Add( formShown );
					// Posting "ready" once the form is shown lets the host wait until formShown
					// exists before it sends Show.
					formMain.Shown += delegate { controller.PostMessageToHost( "ready", false ); };
					// Blocks this operation's thread until formMain is closed.
					Application.Run( formMain );
					break;

				case "fetch":
					foreach ( MediaStream stream in msgRequest.Streams )
						stream.SetInformation( "data", Encoding.UTF8.GetString( controller.RequestStream( stream ) ) );
					break;
			}
			foreach ( MediaStream stream in msgRequest.Streams )
				stream.SetInformation( "apartment", Thread.CurrentThread.GetApartmentState().ToString() );
			lstResults = msgRequest.Streams;
		}
	}
}
