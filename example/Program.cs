/*
 * Runs a console host that loads SaveController in a separate AppDomain and drives it only through
 * messages to an AddInManager proxy. Main passes the output folder in as Settings, sends
 * ApplicationStart, then sends one "save" invoke request carrying a host-served stream plus any
 * files named on the command line. SaveOperation hands those streams to FormUpload, which calls
 * back Upload for each one. Upload fetches the bytes with RequestStream and writes them into the
 * folder. Main polls for replies, answers each stream request, and stops at OperationComplete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Obvivia.Interfaces.MediaExchange;

namespace Example
{
	/// <summary>
	/// The add-in: one invoke point that saves the streams it is given into a folder, which the
	/// host hands it as the controller's Settings.
	/// </summary>
	public class SaveController : MediaController
	{
		private string sFolder = string.Empty;

		public override string ControllerName { get { return "Save to folder"; } }
		public override string ShortName { get { return "Save"; } }

		/// <summary>
		/// The host writes the output folder here before invoking, and each new operation copies
		/// the value it holds at that moment.
		/// </summary>
		public override string Settings
		{
			get { return sFolder; }
			set { sFolder = value; }
		}

		public override MediaInvokePoint[] InvokePoints
		{
			// The ID "save" must match the invoke point named in Main's InvokeRequestMessage.
			get { return new MediaInvokePoint[] { new MediaInvokePoint( "save" ) { Title = "Save into the folder", Direction = InvokeStreamDirection.Sink } }; }
		}

		protected override MediaOperation CreateInvokeHandler( InvokeRequestMessage Message )
		{
			return new SaveOperation( this, Message, sFolder );
		}
	}

	/// <summary>
	/// Uploads the streams through FormUpload: each is fetched with RequestStream and written into
	/// the folder.
	/// </summary>
	public class SaveOperation : MediaOperation, IMediaUploader
	{
		private InvokeRequestMessage msgRequest;
		private string sFolder;
		private FormUpload formUpload = null;
		/// <summary>
		/// Only the streams that were actually written are added here, so the operation's results
		/// can be fewer than the streams it was sent.
		/// </summary>
		private List<MediaStream> lstSaved = new List<MediaStream>();

		public SaveOperation( MediaController Host, InvokeRequestMessage Message, string TargetFolder )
			: base( Host, Message.OperationID )
		{
			msgRequest = Message;
			sFolder = TargetFolder;
		}

		protected override void DoWork()
		{
			// Creates any missing parent folders and does nothing if the folder already exists.
			Directory.CreateDirectory( sFolder );
			formUpload = new FormUpload();
			// FormUpload calls back this object's Upload once per stream and reports failures
			// through LogError.
			formUpload.Upload( sFolder, this, msgRequest.Streams );
			// The results are published after Upload returns, so they list only the streams that
			// reached disk.
			lstResults = lstSaved.ToArray();
		}

		protected override void OnCancel()
		{
			// formUpload stays null until DoWork creates it, so a cancel that arrives earlier has
			// nothing to stop.
			if ( formUpload != null )
				formUpload.Cancel();
		}

		public void Upload( MediaStream Target )
		{
			string sPath = Path.Combine( sFolder, Target.Filename );
			// For a custom: stream, this sends the host a StreamRequestMessage, which Main's loop
			// answers. For a file stream, the bytes come straight from the file.
			File.WriteAllBytes( sPath, controller.RequestStream( Target ) );
			// Main reads this "saved" entry back from the completed operation's streams.
			Target.SetInformation( "saved", sPath );
			lstSaved.Add( Target );
		}

		public void LogError( Exception ex )
		{
			controller.PostMessageToHost( ex, false );
		}
	}

	/// <summary>
	/// The host: loads the add-in in its own AppDomain and talks to it in messages.
	/// </summary>
	public static class Program
	{
		public static int Main( string[] args )
		{
			if ( args.Length < 1 )
			{
				Console.WriteLine( "usage: Example.exe OUTPUT-FOLDER [FILE...]" );
				return 1;
			}

			// The new domain shares this program's base directory, so it can load both this
			// assembly and the interfaces assembly.
			AppDomain objDomain = AppDomain.CreateDomain( "add-in", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory } );
			AddInManager manager = (AddInManager)objDomain.CreateInstanceAndUnwrap( typeof( AddInManager ).Assembly.FullName, typeof( AddInManager ).FullName );
			manager.Open( typeof( Program ).Assembly.Location, typeof( SaveController ).FullName );
			// The path is resolved against this process's current directory before it is passed to
			// the add-in as Settings.
			manager.Settings = Path.GetFullPath( args[ 0 ] );
			Console.WriteLine( "{0} ({1})", manager.ControllerName, manager.ShortName );
			foreach ( MediaInvokePoint point in manager.InvokePoints )
				Console.WriteLine( "  invoke point '{0}': {1}", point.ID, point );

			manager.SendMessage( new MediaMessage( MediaMessageTypes.ApplicationStart ) );
			List<MediaStream> lstStreams = new List<MediaStream>();
			// A custom: URI has no file behind it, so its contents must come from the host.
			lstStreams.Add( new MediaStream( new Uri( "custom:greeting" ), "greeting.txt" ) { ContentType = "text/plain" } );
			for ( int nArg = 1; nArg < args.Length; ++nArg )
				lstStreams.Add( new MediaStream( new FileInfo( args[ nArg ] ) ) );
			manager.SendMessage( new InvokeRequestMessage( "save", Guid.NewGuid().ToString(), lstStreams.ToArray() ) );

			// The loop polls because GetMessage returns null when nothing is waiting; it sleeps 50
			// ms between empty polls.
			OperationCompleteMessage msgComplete = null;
			while ( msgComplete == null )
			{
				MediaMessage msg = manager.GetMessage();
				if ( msg == null )
					Thread.Sleep( 50 );
				else if ( msg is StreamRequestMessage )
				{
					Console.WriteLine( "stream request: {0}", ( (StreamRequestMessage)msg ).Stream.URL );
					// The reply reuses the request's OperationID, because a mismatched ID is
					// refused. Every request gets the same greeting bytes.
					manager.SendMessage( new StreamCompleteMessage( msg.OperationID, Encoding.UTF8.GetBytes( "Hello from the host\n" ) ) );
				}
				else if ( msg is LogErrorMessage )
					Console.WriteLine( "error: {0}", ( (LogErrorMessage)msg ).Message );
				else
					msgComplete = msg as OperationCompleteMessage;
			}

			Console.WriteLine( "operation complete: {0}{1}", msgComplete.IsSuccess ? "success" : "failed, ", msgComplete.Reason );
			foreach ( MediaStream stream in msgComplete.Streams )
				Console.WriteLine( "  {0} ({1}, {2}): saved {3}", stream.Filename, stream.URL, stream.ContentType, stream.GetInformation( "saved" ) );

			// ApplicationEnd is sent before Close, since calls through the proxy fail once it is
			// closed; the domain is unloaded last.
			manager.SendMessage( new MediaMessage( MediaMessageTypes.ApplicationEnd ) );
			manager.Close();
			AppDomain.Unload( objDomain );
			return 0;
		}
	}
}
