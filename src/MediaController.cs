/*
 * Serves as the abstract base for add-in controllers that a host drives by messages. The host
 * calls SendMessage with requests and polls GetMessage for the replies the controller queues. At
 * most one MediaOperation runs at a time in operServer. Each SendMessage or GetMessage call first
 * checks that operation, and once it has completed or failed, queues an OperationCompleteMessage
 * and frees the slot. RequestStream lets an operation thread fetch data either directly with
 * WebClient or, for "custom:" URLs, by posting a StreamRequestMessage and waiting until the host
 * answers through SendMessage with a matching StreamCompleteMessage.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using System.Text;
using System.Threading;

using System.Net;
using System.Security.Cryptography;

namespace Obvivia.Interfaces.MediaExchange
{
	[Serializable]
	public abstract class MediaController : MarshalByRefObject, IDisposable
    {
        #region Core Interface
        #region Variables
        /// <summary>
        /// A new GUID per instance, used by AddInManager as the controller's key in
        /// ControllerRepository.
        /// </summary>
        private string sID = Guid.NewGuid().ToString();
        private object objLock = new object();
        private Queue<MediaMessage> queueHost = new Queue<MediaMessage>();
        /// <summary>
        /// Signalled by CompleteStream to wake RequestStream. The waiter also times out every 250
        /// ms and rechecks msgComplete.
        /// </summary>
        private AutoResetEvent evntStream = new AutoResetEvent( false );
        /// <summary>
        /// Separate from objLock so that only one RequestStream call is in flight, while objLock
        /// stays free for the host's messages.
        /// </summary>
        private object objRequestLock = new object();
		private MediaOperation operServer = null;
		/// <summary>
		/// Hold the single outstanding custom stream request and its reply. RequestStream clears
		/// both in its finally block.
		/// </summary>
		private StreamRequestMessage msgRequest = null;
		private StreamCompleteMessage msgComplete = null;
		#endregion
		
		#region Initialization
        protected MediaController()
        {
        }
		#endregion

		#region Dispose Support
		// Use C# destructor syntax for finalization code.
		// This destructor will run only if the Dispose method
		// does not get called.
		// It gives your base class the opportunity to finalize.
		// Do not provide destructors in types derived from this class.
		~MediaController()
		{
			// Do not re-create Dispose clean-up code here.
			// Calling Dispose(false) is optimal in terms of
			// readability and maintainability.
			Dispose( false );
		}

		public void Dispose()
		{
			// Do not change this code.  Put cleanup code in Dispose( bool disposing ).
			Dispose( true );
			GC.SuppressFinalize( this );
		}

		//  Dispose( bool disposing ) executes in two distinct scenarios.
		//  If disposing equals true, the method has been called directly
		//  or indirectly by a user's code. Managed and unmanaged resources
		//  can be disposed.
		//  If disposing equals false, the method has been called by the 
		//  runtime from inside the finalizer and you should not reference 
		//  other objects. Only unmanaged resources can be disposed.
		protected virtual void Dispose( bool disposing )
		{
			// override
		}
		#endregion 
        #endregion

        #region Controller Interface
        public string ID
        {
            get { return sID; }
        }

        public virtual string ControllerName
        {
            get { return "MediaController"; }
        }

        public virtual string ShortName
        {
            get { return ControllerName; }
        }

		public virtual string VendorNotice
		{
			get { return string.Empty; }
		}

		public virtual string Settings
		{
			get { return string.Empty; }
			set { }
		}

		/// <summary>
		/// Returns the 16-byte MD5 of LicenseID's UTF-8 bytes, then Data, then LicenseSecret's
		/// UTF-8 bytes, fed in that order. Anyone with the same ID and secret can recompute it for
		/// the same Data. Both properties throw NotSupportedException in this class, so a subclass
		/// must override both for this to work.
		/// </summary>
		public byte[] Challenge( byte[] Data )
		{
			byte[] clientId = Encoding.UTF8.GetBytes( LicenseID );
			byte[] clientSecret = Encoding.UTF8.GetBytes( LicenseSecret );

			MD5CryptoServiceProvider cp = new MD5CryptoServiceProvider();
			cp.TransformBlock( clientId, 0, clientId.Length, clientId, 0 );
			cp.TransformBlock( Data, 0, Data.Length, Data, 0 );
			cp.TransformFinalBlock( clientSecret, 0, clientSecret.Length );

			return cp.Hash;
		}

		public virtual string LicenseID
		{
			get { throw new NotSupportedException(); }
		}

		protected virtual string LicenseSecret
		{
			get { throw new NotSupportedException(); }
		}

		public virtual MediaInvokePoint[] InvokePoints
		{
			get { return new MediaInvokePoint[] { }; }
		}

        protected virtual void OnApplicationStart()
        {
            // override
        }

        protected virtual void OnApplicationEnd()
        {
            // override
        }

        /// <summary>
        /// The base throws for every invoke. StartInvoke catches this, clears the slot and rethrows
        /// it wrapped with the invoke point ID.
        /// </summary>
        protected virtual MediaOperation CreateInvokeHandler( InvokeRequestMessage Message )
        {
            throw new NotSupportedException();
        }

        protected virtual MediaOperation CreateStreamHandler( StreamRequestMessage Message )
        {
            throw new Exception( string.Format( "{0}: stream request '{1}' not supported", ShortName, Message.Stream.URL ) );
        }
        #endregion

        #region Message Passing
        public void PostMessageToHost( MediaMessage Message )
        {
            lock (objLock)
            {
                queueHost.Enqueue( Message );
            }
        }

        public void PostMessageToHost( string Message, bool IsSerious )
        {
            lock (objLock)
            {
                queueHost.Enqueue( new LogErrorMessage( Message, IsSerious ) );
            }
        }

		public void PostMessageToHost( Exception ex, bool IsSerious )
		{
			lock ( objLock )
			{
				queueHost.Enqueue( new LogErrorMessage( ex, IsSerious ) );
			}
		}

        public MediaMessage GetMessage()
        {
            // Polling the operation first means a finished operation's OperationCompleteMessage is
            // queued, and can be returned, in this same call.
            UpdateServerState();

            lock (objLock)
            {
                if ( queueHost.Count == 0 )
                    return null;

                return queueHost.Dequeue();
            }
        }

        public void SendMessage( MediaMessage Message )
        {
            UpdateServerState();

            // Each case casts to the concrete message class, so the MessageType must match the
            // object's actual type or the cast throws.
            switch (Message.MessageType)
            {
                case MediaMessageTypes.ApplicationStart:
                    OnApplicationStart();
                    break;

                case MediaMessageTypes.ApplicationEnd:
                    OnApplicationEnd();
                    break;

                case MediaMessageTypes.CancelOperation:
                    CancelOperation( (OperationCancelMessage)Message );
                    break;

				case MediaMessageTypes.ShowOperation:
					ShowOperation( (OperationShowMessage)Message );
					break;

                case MediaMessageTypes.InvokeRequest:
                    StartInvoke( (InvokeRequestMessage)Message );
                    break;

                case MediaMessageTypes.StreamRequest:
                    StartStream( (StreamRequestMessage)Message );
                    break;

                case MediaMessageTypes.StreamComplete:
                    CompleteStream( (StreamCompleteMessage)Message );
                    break;

                default:
                    // Types not listed here, including controller-to-host types such as LogError
                    // and OperationComplete, are rejected.
                    throw new Exception( "Invalid message type" );
            }
        }
        #endregion

		#region Operation Management
		/// <summary>
		/// New and Running leave operServer in place. PostMessageToHost takes objLock again, which
		/// works because lock is reentrant on the same thread.
		/// </summary>
		private void UpdateServerState()
		{
			lock ( objLock )
			{
				if ( operServer == null )
					return;

				switch ( operServer.CurrentState )
				{
					case MediaOperationState.Completed:
						PostMessageToHost( new OperationCompleteMessage( operServer.OperationID, operServer.Results ) );
						operServer = null;
						break;

					case MediaOperationState.Failed:
						// A failed operation is reported with the string constructor, so the
						// message has IsSuccess false, no streams and the failure text as Reason.
						PostMessageToHost( new OperationCompleteMessage( operServer.OperationID, operServer.ReasonForFailure ) );
						operServer = null;
						break;
				}
			}
		}

		private void StartInvoke( InvokeRequestMessage Message )
		{
			lock ( objLock )
			{
				// Only one operation at a time: a second request throws until a later GetMessage
				// or SendMessage sees the first one finish and clears the slot.
				if ( operServer != null )
					throw new Exception( string.Format( "{0}: Cannot process this request at this time.", ShortName ) );

				try
				{
					operServer = CreateInvokeHandler( Message );
					operServer.Start();
				}
				catch ( Exception ex )
				{
					// Clearing the slot keeps a handler that failed to build or start from
					// blocking later requests.
					operServer = null;
					throw new Exception( string.Format( "{0}: Invoke request '{1}' failed", ShortName, Message.InvokePoint ), ex );
				}
			}
		}

		private void CancelOperation( OperationCancelMessage Message )
		{
			lock ( objLock )
			{
				if ( operServer != null )
				{
					// A null message or one with the running operation's ID is accepted. With no
					// operation running, the cancel is silently ignored.
					if ( ( Message != null ) && ( Message.OperationID != operServer.OperationID ) )
						throw new Exception( string.Format( "{0}: cancel operation ID does not match invoke",ShortName) );
					operServer.Cancel();
				}
			}
		}

		private void ShowOperation( OperationShowMessage Message )
		{
			lock ( objLock )
			{
				if ( operServer != null )
				{
					if ( ( Message != null ) && ( Message.OperationID != operServer.OperationID ) )
						throw new Exception( string.Format( "{0}: show operation ID does not match invoke", ShortName ) );
					operServer.Show();
				}
			}
		}
		#endregion

		#region Streams
		private void StartStream( StreamRequestMessage Message )
		{
			lock ( objLock )
			{
				if ( operServer != null )
					throw new Exception( string.Format( "{0}: Cannot process this request at this time.", ShortName ) );

				try
				{
					operServer = CreateStreamHandler( Message );
					operServer.Start();
				}
				catch ( Exception ex )
				{
					operServer = null;
					throw new Exception( string.Format("{0}: Error starting stream '{1}'",ShortName,Message.Stream.URL), ex );
				}
			}
		}

		public byte[] RequestStream( MediaStream Target )
		{
			lock ( objRequestLock )
			{
				// The prefix test is case-insensitive, so "Custom:x" goes to the host too. File
				// URLs built by MediaStream(FileInfo) are downloaded directly here.
				if ( !Target.URL.ToLower().StartsWith( "custom:" ) )	
				{	// perform simple byte download
					using ( WebClient objClient = new WebClient() )
						return objClient.DownloadData( Target.URL );
				}

				// objLock is held only while posting, not while waiting, so the host's SendMessage
				// can take it to deliver the StreamCompleteMessage.
				lock ( objLock )
				{
					if ( msgRequest == null )
						msgRequest = new StreamRequestMessage( Target, Guid.NewGuid().ToString() );
					PostMessageToHost( msgRequest );
				}

				try
				{
					// Waits until CompleteStream stores a reply, rechecking every 250 ms in case a
					// signal is missed.
					while ( msgComplete == null )
						evntStream.WaitOne( 250 );

					if ( !msgComplete.IsSuccess )
						throw new Exception( string.Format( "Stream '{0}' read failed: {1}", msgRequest.Stream.URL, msgComplete.Reason ) );

					return msgComplete.Data;
				}
				finally
				{
					// Cleared on success and failure alike, so the next request builds a new
					// message with a new ID.
					msgRequest = null;
					msgComplete = null;
				}

			}
		}

		private void CompleteStream( StreamCompleteMessage Message )
		{
			lock ( objLock )
			{
				if ( msgRequest == null )
					throw new Exception( string.Format( "{0}: No current stream request", ShortName ) );
				// A stale or foreign completion throws here and leaves the current request still
				// waiting.
				if ( Message.OperationID != msgRequest.OperationID )
					throw new Exception( string.Format( "{0}: stream completion does not match request", ShortName ) );

				msgComplete = Message;
				evntStream.Set();
			}
		}
		#endregion 
	}
}
