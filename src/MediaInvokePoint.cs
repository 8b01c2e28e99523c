using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

namespace Obvivia.Interfaces.MediaExchange
{
	/// <summary>
	/// Options for how an invoke point will be treated.
	/// </summary>
	[Flags()]
	public enum InvokeStreamDirection
	{
		/// <summary>
		/// Handles media sink operations uniquely
		/// </summary>
		Sink = 0x1,

		/// <summary>
		/// Handles media source operations uniquely
		/// </summary>
		Source = 0x2,

		/// <summary>
		/// Returns no media data
		/// </summary>
		None = 0,

		/// <summary>
		/// Returns media source data for any media sink operation
		/// </summary>
		Both = 0x3
	}

	/// <summary>
	/// Designates a group for which an invoke point should appear under.
	/// </summary>
	[Flags()]
	public enum MediaInvokeGroup
	{
		/// <summary>
		/// Group contains invokes that share media
		/// </summary>
		ShareImages = 0x1,

		/// <summary>
		/// Group contains invokes that print media
		/// </summary>
		PrintImages = 0x2,

		/// <summary>
		/// Group contains invokes that get media
		/// </summary>
		GetImages = 0x4
	}

	/// <summary>
	/// Helper invoke point class for the external controller to specify
	/// methods by which v2 hosts can ask the service to operate on media.
	/// </summary>
	[Serializable()]
	public sealed class MediaInvokePoint
	{
		private string sID;
		private InvokeStreamDirection nDirection = InvokeStreamDirection.None;
		private byte[] dataIcon = null;
		private string sTitle = string.Empty;
		private string sDescription = string.Empty;
		/// <summary>
		/// Invoke points appear under sharing unless a group is set.
		/// </summary>
		private MediaInvokeGroup nGroup = MediaInvokeGroup.ShareImages;

		/// <summary>
		/// Constructs a new invoke point.
		/// </summary>
		public MediaInvokePoint( string TargetID )
		{
			sID = TargetID;
		}

		public override string ToString()
		{
			// Lets list controls show the title directly.
			return Title;
		}

		/// <summary>
		/// Unique ID for the invoke operation.
		/// </summary>
		public string ID
		{
			get { return sID; }
		}

		/// <summary>
		/// Title for the invoke operation.
		/// </summary>
		public string Title
		{
			get { return sTitle; }
			set { sTitle = value; }
		}

		/// <summary>
		/// Description for the invoke operation.
		/// </summary>
		public string Description
		{
			get { return sDescription; }
			set { sDescription = value; }
		}

		/// <summary>
		/// Media Exchange category description; some hosts will not
		/// search for invokes outside specified categories.
		/// </summary>
		public MediaInvokeGroup SinkGroup
		{
			get { return nGroup; }
			set { nGroup = value; }
		}

		/// <summary>
		/// Manages which direction media flows for the invoke point.
		/// </summary>
		public InvokeStreamDirection Direction
		{
			get { return nDirection; }
			set { nDirection = value; }
		}

		/// <summary>
		/// Helper function invokes may use to represent themselves to users.
		/// </summary>
		public byte[] IconData
		{
			// Null until SetIcon is called. Otherwise it holds BMP-encoded bytes.
			get { return dataIcon; }
		}

		public void SetIcon( Bitmap Target )
		{
			using ( MemoryStream stmIcon = new MemoryStream() )
			{
				Target.Save( stmIcon, ImageFormat.Bmp );
				// MemoryStream.ToArray still works after Close, so reading the bytes after closing
				// is allowed.
				stmIcon.Close();

				dataIcon = stmIcon.ToArray();
			}
		}
	}
}
