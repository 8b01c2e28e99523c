using System;
using System.Collections.Generic;

namespace Obvivia.Interfaces.MediaExchange
{
	/// <summary>
	/// Enumerates categories of messages that can flow from the host to
	/// controller and vice-versa.
	/// </summary>
	public enum MediaMessageTypes
	{
		/// <summary>
		/// Sent by the host to indicate that the application is starting.
		/// Let's the controller perform any initialization it needs to.
		/// </summary>
		ApplicationStart = 1000,

		/// <summary>
		/// Sent by the host to indicate that the application is ending.
		/// Let's the controller perform any clean-up it needs to.
		/// </summary>
		ApplicationEnd,

		/// <summary>
		/// Sent by the host to the controller to request it perform 
		/// some action with media.
		/// </summary>
		InvokeRequest,

		/// <summary>
		/// Sent by the host to the controller to request it stop trying to
		/// process requests.
		/// </summary>
		CancelOperation,

		/// <summary>
		/// Sent by the host to the controller to request it bring its main
		/// form to front and make it active.
		/// </summary>
		ShowOperation,

		/// <summary>
		/// Sent the by controller when an error occurs as a result of making
		/// calls.
		/// </summary>
		LogError = 2000,

		/// <summary>
		/// Sent by the controller when an operation has completed or aborted.
		/// </summary>
		OperationComplete,

		/// <summary>
		/// Sent by the controller when it wants to obtain media data from the
		/// host.  The data is not passed through this message, only a URL is
		/// included.  Checking the URL may provide some indication of what the
		/// items are about.
		/// </summary>
		StreamRequest = 3000,

		/// <summary>
		/// Sent by the host when it is complete with a stream request.
		/// </summary>
		StreamComplete
	}

	/// <summary>
	/// Serializable class for communication between the host and the controller.
	/// </summary>
	[Serializable]
	public class MediaMessage
	{
		/// <summary>
		/// Message type values are grouped: 1000s go from host to controller, 2000s from controller
		/// to host, and 3000s are the stream exchange.
		/// </summary>
		private MediaMessageTypes nMsgType;
		private string sOperationID;

		public MediaMessage( MediaMessageTypes Target )
		{
			nMsgType = Target;
			// Messages with no operation get an empty ID, not null.
			sOperationID = string.Empty;
		}

		public MediaMessage( MediaMessageTypes Target, string TargetOperation )
		{
			nMsgType = Target;
			sOperationID = TargetOperation;
		}

		/// <summary>
		/// Unique ID for the operation this message is responding to.  Not all
		/// messages will have this field set as it is completely irrelevant to
		/// the context.
		/// </summary>
		public string OperationID
		{
			get { return sOperationID; }
		}

		/// <summary>
		/// Type designator for this media message.  Controllers should handle only
		/// messages that apply to them, but not every message coming in.
		/// </summary>
		public MediaMessageTypes MessageType
		{
			get { return nMsgType; }
		}
	}

	/// <summary>
	/// Message sent by the host to the controller to request it carry out an
	/// action on media.
	/// </summary>
	[Serializable]
	public class InvokeRequestMessage : MediaMessage
	{
		private string sInvokePointID;
		private MediaStream[] lstStreams;

		public InvokeRequestMessage( string TargetInvoke, string TargetOperation, params MediaStream[] TargetStreams )
			: base( MediaMessageTypes.InvokeRequest, TargetOperation )
		{
			sInvokePointID = TargetInvoke;
			// With params, passing no streams gives an empty array, but passing null explicitly
			// leaves this field null.
			lstStreams = TargetStreams;
		}

		/// <summary>
		/// Designates the invoke point ID that generated this request message.
		/// </summary>
		public string InvokePoint
		{
			get { return sInvokePointID; }
		}

		/// <summary>
		/// List of media streams to be processed by the operation.  If the invoke
		/// point is a sink, this may be empty.
		/// </summary>
		public MediaStream[] Streams
		{
			get { return lstStreams; }
		}
	}

	/// <summary>
	/// Message sent by the controller when an operation completes or aborts.
	/// </summary>
	[Serializable]
	public class OperationCompleteMessage : MediaMessage
	{
		private bool bSuccess;
		private MediaStream[] lstStreams;
		private string sReason;

		/// <summary>
		/// Success constructor. The controller passes the operation's Results, which are never
		/// null.
		/// </summary>
		public OperationCompleteMessage( string TargetOperation, params MediaStream[] TargetStreams )
			: base( MediaMessageTypes.OperationComplete, TargetOperation )
		{
			lstStreams = TargetStreams;
			bSuccess = true;
			sReason = string.Empty;
		}

		public OperationCompleteMessage( string TargetOperation, string ErrorMessage )
			: base( MediaMessageTypes.OperationComplete, TargetOperation )
		{
			// Failure messages always carry an empty stream array, so a receiver can enumerate it
			// without checking for null.
			lstStreams = new MediaStream[ 0 ];
			bSuccess = false;
			sReason = ErrorMessage;
		}

		/// <summary>
		/// Reason for failure when not successful.
		/// </summary>
		public string Reason
		{
			get { return sReason; }
		}

		/// <summary>
		/// Indicates whether or not the operation was successful.
		/// </summary>
		public bool IsSuccess
		{
			get { return bSuccess; }
		}

		/// <summary>
		/// List of Media Streams that result from the successful conclusion of an
		/// invoke point.
		/// </summary>
		public MediaStream[] Streams
		{
			get { return lstStreams; }
		}
	}

	/// <summary>
	/// Message from the host to cancel processing of an operation.
	/// </summary>
	[Serializable]
	public class OperationCancelMessage : MediaMessage
	{
		public OperationCancelMessage( string TargetOperation )
			: base( MediaMessageTypes.CancelOperation, TargetOperation )
		{
		}
	}

	[Serializable]
	public class OperationShowMessage : MediaMessage
	{
		public OperationShowMessage( string TargetOperation )
			: base( MediaMessageTypes.ShowOperation, TargetOperation )
		{
		}
	}

	/// <summary>
	/// Message sent by the controller requesting a stream of data to be downloaded
	/// from the host.
	/// </summary>
	[Serializable]
	public class StreamRequestMessage : MediaMessage
	{
		private MediaStream stream;

		/// <summary>
		/// The operation ID is a new GUID created for each stream request. A StreamComplete has to
		/// carry that same ID to be accepted.
		/// </summary>
		public StreamRequestMessage( MediaStream TargetStream, string TargetOperation )
			: base( MediaMessageTypes.StreamRequest, TargetOperation )
		{
			stream = TargetStream;
		}

		/// <summary>
		/// Designates the media stream this request is for.
		/// </summary>
		public MediaStream Stream
		{
			get { return stream; }
		}
	}

	/// <summary>
	/// Message sent by the host indicating success or failure of the stream
	/// request.
	/// </summary>
	[Serializable]
	public class StreamCompleteMessage : MediaMessage
	{
		private bool bSuccess;
		private string sReason;
		private byte[] data;

		public StreamCompleteMessage( string TargetOperation, byte[] TargetData )
			: base( MediaMessageTypes.StreamComplete, TargetOperation )
		{
			data = TargetData;
			bSuccess = true;
			sReason = string.Empty;
		}

		public StreamCompleteMessage( string TargetOperation, string ErrorMessage )
			: base( MediaMessageTypes.StreamComplete, TargetOperation )
		{
			// Data is null on failure; RequestStream checks IsSuccess before reading it.
			data = null;
			bSuccess = false;
			sReason = ErrorMessage;
		}

		/// <summary>
		/// Designates the actual application data to be sent to the controller
		/// if the request was successful.
		/// </summary>
		public byte[] Data
		{
			get { return data; }
		}

		/// <summary>
		/// Reason the request failed if the act was unsuccessful.
		/// </summary>
		public string Reason
		{
			get { return sReason; }
		}

		/// <summary>
		/// Indicates whether or not the stream operation was successful.
		/// </summary>
		public bool IsSuccess
		{
			get { return bSuccess; }
		}
	}

	/// <summary>
	/// Sent by the controller indicating some manner of failure on its side of
	/// things.
	/// </summary>
	[Serializable]
	public class LogErrorMessage : MediaMessage
	{
		private bool bIsSerious;
		private string sMessage;
		private string sSource;
		private string sStackTrace;

		public LogErrorMessage( Exception ex, bool Serious )
			: base( MediaMessageTypes.LogError )
		{
			bIsSerious = Serious;
			sMessage = ex.Message;
			// Source and StackTrace are copied as strings because Exception objects are not always
			// serializable across domains. They may be null for an exception that was never
			// thrown.
			sSource = ex.Source;
			sStackTrace = ex.StackTrace;
		}

		public LogErrorMessage( string TargetMessage, bool Serious )
			: base( MediaMessageTypes.LogError )
		{
			bIsSerious = Serious;
			sMessage = TargetMessage;
			sSource = string.Empty;
			sStackTrace = string.Empty;
		}

		/// <summary>
		/// If TRUE, the host will abort the operation. If FALSE, the host will use
		/// the error message data if it can but may try to complete.
		/// </summary>
		public bool IsSerious
		{
			get { return bIsSerious; }
		}

		/// <summary>
		/// Error message text returned by the controller.
		/// </summary>
		public string Message
		{
			get { return sMessage; }
		}

		/// <summary>
		/// Source property from the Exception object the error was thrown from.
		/// </summary>
		public string Source
		{
			get { return sSource; }
		}

		/// <summary>
		/// StackTrace property from the Exception object the error was thrown from.
		/// Useful when sending debugging information to the application developers.
		/// </summary>
		public string StackTrace
		{
			get { return sStackTrace; }
		}
	}
}
