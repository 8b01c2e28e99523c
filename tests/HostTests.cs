/*
 * Tests AddInManager the way a host uses it. Each Host creates a new AppDomain, unwraps an
 * AddInManager proxy there and opens a controller from this test assembly by type name. Tests send
 * messages, then poll replies with Until, which keeps every message up to the first one of the
 * awaited type, so earlier LogError messages can be checked in order. Tests run one at a time, and
 * each Host unloads its domain when disposed. Exceptions thrown inside the add-in domain reach the
 * tests through the proxy, and ErrorOf captures their messages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Obvivia.Interfaces.MediaExchange;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace MediaExchange.Tests
{
	/// <summary>
	/// Plays the host: AddInManager in a second AppDomain, the tests' controller opened through it.
	/// </summary>
	public sealed class Host : IDisposable
	{
		/// <summary>
		/// CodeBase is a file URI, and LocalPath turns it into the path that Open expects.
		/// </summary>
		public static string AssemblyPath = new Uri( typeof( Host ).Assembly.CodeBase ).LocalPath;
		public AppDomain Domain;
		public AddInManager Manager;

		public Host( string TypeName )
		{
			Domain = AppDomain.CreateDomain( "add-in", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory } );
			Manager = (AddInManager)Domain.CreateInstanceAndUnwrap( typeof( AddInManager ).Assembly.FullName, typeof( AddInManager ).FullName );
			// A null type name leaves the manager unopened, for tests of calls made before Open.
			if ( TypeName != null )
				Manager.Open( Host.AssemblyPath, "MediaExchange.Tests." + TypeName );
		}

		/// <summary>
		/// Polls GetMessage until a message of the given type arrives, and returns all it got.
		/// </summary>
		public List<MediaMessage> Until( MediaMessageTypes Type )
		{
			List<MediaMessage> lstMessages = new List<MediaMessage>();
			DateTime dteCutOff = DateTime.Now.AddSeconds( 15 );
			// Messages of other types are kept along the way. Example: for a failing invoke, this
			// returns the LogError message followed by the OperationComplete message.
			while ( ( lstMessages.Count == 0 ) || ( lstMessages[ lstMessages.Count - 1 ].MessageType != Type ) )
			{
				// Fails the test with "no" plus the awaited type after 15 seconds.
				Assert.True( DateTime.Now < dteCutOff, "no " + Type );
				MediaMessage msg = Manager.GetMessage();
				if ( msg == null )
					Thread.Sleep( 20 );
				else
					lstMessages.Add( msg );
			}
			return lstMessages;
		}

		public T Last<T>( MediaMessageTypes Type ) where T : MediaMessage
		{
			List<MediaMessage> lstMessages = Until( Type );
			// The caller's T must match the message class that the awaited type produces.
			return (T)lstMessages[ lstMessages.Count - 1 ];
		}

		public void Dispose()
		{
			AppDomain.Unload( Domain );
		}

		public static void CheckResolver()
		{
			// Runs inside the add-in domain through DoCallBack. A different assembly name and
			// version must resolve to the loaded interfaces assembly.
			Assembly assm = Assembly.Load( "Other.MediaExchange, Version=9.0.0.0" );
			if ( assm != typeof( MediaController ).Assembly )
				throw new Exception( "not resolved" );
		}
	}

	public class HostTests
	{
		private static string ErrorOf( Action Target )
		{
			// Returns the message of whatever exception the action throws, including ones thrown
			// across the domain boundary.
			return Assert.ThrowsAny<Exception>( () => Target() ).Message;
		}

		[Fact]
		public void LoadReadsTheControllerThroughTheProxyAndCloses()
		{
			using ( Host host = new Host( "TestController" ) )
			{
				AddInManager manager = host.Manager;
				Assert.False( string.IsNullOrEmpty( manager.ID ) );
				Assert.Equal( "Echo", manager.ControllerName );
				Assert.Equal( "E", manager.ShortName );
				Assert.Equal( "Test vendor", manager.VendorNotice );
				Assert.Equal( "test-id", manager.LicenseID );
				manager.Settings = "a=1";
				Assert.Equal( "a=1", manager.Settings );
				Assert.Equal( "echo", manager.InvokePoints[ 0 ].ID );
				manager.Close();
				// After Close, every call through the proxy fails with the unregistered-object
				// error.
				Assert.Equal( "This object is not registered", ErrorOf( () => manager.ControllerName.ToString() ) );
			}
		}

		[Fact]
		public void LoadRefusesOtherTypesAndCallsBeforeOpen()
		{
			using ( Host host = new Host( null ) )
			{
				Assert.Equal( "This object is not registered", ErrorOf( () => host.Manager.SendMessage( new MediaMessage( MediaMessageTypes.ApplicationStart ) ) ) );
				// Open refuses any type that does not derive from MediaController.
				Assert.Contains( "Type 'MediaExchange.Tests.TestUploader' is not a MediaController", ErrorOf( () => host.Manager.Open( Host.AssemblyPath, "MediaExchange.Tests.TestUploader" ) ) );
			}
		}

		[Fact]
		public void ResolverBindsMediaExchangeNamesInTheAddInDomain()
		{
			using ( Host host = new Host( null ) )
			{
				host.Domain.DoCallBack( Host.CheckResolver );
			}
		}

		[Fact]
		public void ApplicationStartAndEndReachTheControllerAndHostMessagesAreRefused()
		{
			using ( Host host = new Host( "TestController" ) )
			{
				host.Manager.SendMessage( new MediaMessage( MediaMessageTypes.ApplicationStart ) );
				Assert.Equal( "started", host.Last<LogErrorMessage>( MediaMessageTypes.LogError ).Message );
				host.Manager.SendMessage( new MediaMessage( MediaMessageTypes.ApplicationEnd ) );
				Assert.Equal( "ended", host.Last<LogErrorMessage>( MediaMessageTypes.LogError ).Message );
				// Messages that only an add-in should send are refused when the host sends them.
				Assert.Equal( "Invalid message type", ErrorOf( () => host.Manager.SendMessage( new OperationCompleteMessage( "op" ) ) ) );
			}
		}

		[Fact]
		public void InvokeRunsOnItsOwnStaThreadAndReturnsResults()
		{
			using ( Host host = new Host( "TestController" ) )
			{
				host.Manager.SendMessage( new InvokeRequestMessage( "echo", "op1", new MediaStream( new Uri( "custom:a" ), "a" ) ) );
				OperationCompleteMessage msg = host.Last<OperationCompleteMessage>( MediaMessageTypes.OperationComplete );
				Assert.True( msg.IsSuccess );
				Assert.Equal( "op1", msg.OperationID );
				Assert.Equal( "STA", msg.Streams[ 0 ].GetInformation( "apartment" ) );
			}
		}

		[Fact]
		public void InvokeThatThrowsLogsAndFails()
		{
			using ( Host host = new Host( "TestController" ) )
			{
				host.Manager.SendMessage( new InvokeRequestMessage( "fail", "op1" ) );
				List<MediaMessage> lstMessages = host.Until( MediaMessageTypes.OperationComplete );
				// The serious LogError message arrives before the failed completion, and both
				// carry the exception message.
				LogErrorMessage msgError = (LogErrorMessage)lstMessages[ 0 ];
				Assert.True( msgError.IsSerious );
				Assert.Equal( "broken", msgError.Message );
				OperationCompleteMessage msg = (OperationCompleteMessage)lstMessages[ 1 ];
				Assert.False( msg.IsSuccess );
				Assert.Equal( "broken", msg.Reason );
			}
		}

		[Fact]
		public void InvokeThatCannotStartIsReportedAndFreesTheSlot()
		{
			using ( Host host = new Host( "TestController" ) )
			{
				Assert.Equal( "E: Invoke request 'none' failed", ErrorOf( () => host.Manager.SendMessage( new InvokeRequestMessage( "none", "op1" ) ) ) );
				// A failed start must not leave the operation slot taken, so this second invoke is
				// accepted.
				host.Manager.SendMessage( new InvokeRequestMessage( "echo", "op2" ) );
				Assert.True( host.Last<OperationCompleteMessage>( MediaMessageTypes.OperationComplete ).IsSuccess );
			}
		}

		[Fact]
		public void BaseControllerRefusesInvokesStreamsAndChallenges()
		{
			using ( Host host = new Host( "BareController" ) )
			{
				Assert.Contains( "Invoke request 'echo' failed", ErrorOf( () => host.Manager.SendMessage( new InvokeRequestMessage( "echo", "op1" ) ) ) );
				Assert.Contains( "Error starting stream 'custom:a'", ErrorOf( () => host.Manager.SendMessage( new StreamRequestMessage( new MediaStream( new Uri( "custom:a" ), "a" ), "s1" ) ) ) );
				Assert.Throws<NotSupportedException>( () => host.Manager.Challenge( new byte[] { 1 } ) );
			}
		}

		[Fact]
		public void CancelAbortsARunningOperationAndRefusesOthers()
		{
			using ( Host host = new Host( "TestController" ) )
			{
				// A cancel sent when no operation is running is accepted without an error.
				host.Manager.SendMessage( new OperationCancelMessage( "op1" ) );
				host.Manager.SendMessage( new InvokeRequestMessage( "hang", "op1" ) );
				// Only one operation can run at a time, so a second invoke is refused while "hang"
				// runs.
				Assert.Contains( "Cannot process this request at this time.", ErrorOf( () => host.Manager.SendMessage( new InvokeRequestMessage( "echo", "op2" ) ) ) );
				Assert.Contains( "cancel operation ID does not match invoke", ErrorOf( () => host.Manager.SendMessage( new OperationCancelMessage( "op2" ) ) ) );
				host.Manager.SendMessage( new OperationCancelMessage( "op1" ) );
				List<MediaMessage> lstMessages = host.Until( MediaMessageTypes.OperationComplete );
				Assert.Equal( "cancel", ( (LogErrorMessage)lstMessages[ 0 ] ).Message );
				// OnCancel's "cancel" message comes before the completion, whose reason reports
				// the cancel.
				Assert.Equal( "Operation canceled", ( (OperationCompleteMessage)lstMessages[ 1 ] ).Reason );
			}
		}

		[Fact]
		public void ShowBringsTheFormForwardAndCancelClosesIt()
		{
			using ( Host host = new Host( "TestController" ) )
			{
				host.Manager.SendMessage( new InvokeRequestMessage( "form", "op1" ) );
				// Waits for "ready", so the form exists before Show arrives.
				host.Until( MediaMessageTypes.LogError );
				Assert.Contains( "show operation ID does not match invoke", ErrorOf( () => host.Manager.SendMessage( new OperationShowMessage( "op2" ) ) ) );
				host.Manager.SendMessage( new OperationShowMessage( "op1" ) );
				Assert.Equal( "front 0", host.Last<LogErrorMessage>( MediaMessageTypes.LogError ).Message );
				host.Manager.SendMessage( new OperationCancelMessage( "op1" ) );
				// Cancel closes the form, so the operation completes successfully instead of being
				// reported as canceled.
				Assert.True( host.Last<OperationCompleteMessage>( MediaMessageTypes.OperationComplete ).IsSuccess );
			}
		}

		[Fact]
		public void StreamsComeFromFilesAndFromTheHost()
		{
			string sFolder = Path.Combine( Path.GetTempPath(), Guid.NewGuid().ToString() );
			Directory.CreateDirectory( sFolder );
			File.WriteAllText( Path.Combine( sFolder, "a.jpg" ), "file bytes" );
			using ( Host host = new Host( "TestController" ) )
			{
				MediaStream stmFile = new MediaStream( new FileInfo( Path.Combine( sFolder, "a.jpg" ) ) );
				host.Manager.SendMessage( new InvokeRequestMessage( "fetch", "op1", stmFile, new MediaStream( new Uri( "custom:b" ), "b" ) ) );
				// Only the custom: stream reaches the host; the file's bytes are read inside the
				// add-in.
				StreamRequestMessage msgRequest = host.Last<StreamRequestMessage>( MediaMessageTypes.StreamRequest );
				Assert.Equal( "custom:b", msgRequest.Stream.URL );
				// A reply with the wrong ID is refused, and the request stays pending.
				Assert.Contains( "does not match request", ErrorOf( () => host.Manager.SendMessage( new StreamCompleteMessage( "other", new byte[ 0 ] ) ) ) );
				host.Manager.SendMessage( new StreamCompleteMessage( msgRequest.OperationID, Encoding.UTF8.GetBytes( "host bytes" ) ) );
				OperationCompleteMessage msg = host.Last<OperationCompleteMessage>( MediaMessageTypes.OperationComplete );
				Assert.Equal( "file bytes", msg.Streams[ 0 ].GetInformation( "data" ) );
				Assert.Equal( "host bytes", msg.Streams[ 1 ].GetInformation( "data" ) );
				// Once the operation is done, no stream request is pending, so a further reply is
				// refused.
				Assert.Contains( "No current stream request", ErrorOf( () => host.Manager.SendMessage( new StreamCompleteMessage( msgRequest.OperationID, new byte[ 0 ] ) ) ) );
			}
			Directory.Delete( sFolder, true );
		}

		[Fact]
		public void StreamFailureFromTheHostFailsTheOperationWithItsReason()
		{
			using ( Host host = new Host( "TestController" ) )
			{
				host.Manager.SendMessage( new InvokeRequestMessage( "fetch", "op1", new MediaStream( new Uri( "custom:b" ), "b" ) ) );
				StreamRequestMessage msgRequest = host.Last<StreamRequestMessage>( MediaMessageTypes.StreamRequest );
				// A reply that carries a string instead of bytes reports a failure, and that
				// string ends the operation's reason.
				host.Manager.SendMessage( new StreamCompleteMessage( msgRequest.OperationID, "gone" ) );
				Assert.Equal( "Stream 'custom:b' read failed: gone", host.Last<OperationCompleteMessage>( MediaMessageTypes.OperationComplete ).Reason );
			}
		}

		[Fact]
		public void ChallengeHashesLicenseIdDataAndSecret()
		{
			using ( Host host = new Host( "TestController" ) )
			{
				// The expected answer is the MD5 hash of the UTF-8 text formed by the license ID,
				// the challenge data and the license secret, joined in that order.
				byte[] arrExpected = MD5.Create().ComputeHash( Encoding.UTF8.GetBytes( "test-id" + "data" + "test-secret" ) );
				Assert.Equal( arrExpected, host.Manager.Challenge( Encoding.UTF8.GetBytes( "data" ) ) );
			}
		}
	}
}
