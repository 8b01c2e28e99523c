/*
 * Tests the helper types directly in the test process. TestUploader is handed to FormUpload and,
 * for each stream, records the dialog's label text, the progress bar value and whether it runs on
 * the test thread. It can also throw or click Cancel to show how a batch ends early. The remaining
 * tests check MediaErrorLog's drain-on-Release behavior while a box is open, how MediaStream
 * describes URLs and files, and MediaInvokePoint's defaults and icon encoding.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Obvivia.Interfaces.MediaExchange;
using Xunit;

namespace MediaExchange.Tests
{
	/// <summary>
	/// Records what FormUpload hands it, and what the dialog shows while it works.
	/// </summary>
	public class TestUploader : IMediaUploader
	{
		/// <summary>
		/// Set before Upload starts; its Tag holds the test thread, so Upload can tell which thread
		/// calls it.
		/// </summary>
		public FormUpload Form;
		/// <summary>
		/// A stream with this filename throws before it is recorded, so it never appears in
		/// lstSeen.
		/// </summary>
		public string sFailOn = null;
		public bool bClickCancel = false;
		/// <summary>
		/// Each entry has the form "filename label-text progress% on-test-thread".
		/// </summary>
		public List<string> lstSeen = new List<string>();
		public List<Exception> lstErrors = new List<Exception>();

		public void Upload( MediaStream Target )
		{
			if ( Target.Filename == sFailOn )
				throw new IOException( "disk full" );
			// Waits for the dialog's timer to show this stream's progress.
			string sExpected = string.Format( "Uploading file {0} of", lstSeen.Count + 1 );
			// Waits up to 50 × 20 ms, about one second, for the label to show this stream's
			// number. Example: the second stream waits for "Uploading file 2 of".
			for ( int nTry = 0; ( nTry < 50 ) && !Form.Controls[ "labelMessage" ].Text.StartsWith( sExpected ); ++nTry )
				Thread.Sleep( 20 );
			lstSeen.Add( string.Format( "{0} {1} {2}% {3}", Target.Filename, Form.Controls[ "labelMessage" ].Text, ( (ProgressBar)Form.Controls[ "progressBar1" ] ).Value, Thread.CurrentThread == Form.Tag ) );
			if ( bClickCancel )
			{
				Button buttonCancel = (Button)Form.Controls[ "buttonCancel" ];
				// BeginInvoke runs the click on the dialog's own thread without blocking. The 500
				// ms sleep gives the click time to land before this stream's Upload returns.
				Form.BeginInvoke( new MethodInvoker( buttonCancel.PerformClick ) );
				Thread.Sleep( 500 );
			}
		}

		public void LogError( Exception ex )
		{
			lstErrors.Add( ex );
		}
	}

	public class HelperTests
	{
		private static TestUploader Upload( TestUploader Uploader, params string[] Names )
		{
			List<MediaStream> lstStreams = new List<MediaStream>();
			foreach ( string sName in Names )
				lstStreams.Add( new MediaStream( new Uri( "custom:" + sName ), sName ) );
			Uploader.Form = new FormUpload();
			Uploader.Form.Tag = Thread.CurrentThread;
			// Returns only after the batch is done; by then the dialog is hidden again and its
			// title names the target.
			Uploader.Form.Upload( "Target", Uploader, lstStreams.ToArray() );
			Assert.Equal( "Uploading to Target...", Uploader.Form.Text );
			Assert.False( Uploader.Form.Visible );
			return Uploader;
		}

		[Fact]
		public void UploadShowsProgressForEachStreamOnAWorkerThread()
		{
			TestUploader uploader = Upload( new TestUploader(), "a", "b" );
			// Progress is shown before each stream starts. With two streams, the first sees 0 of 2
			// done (0%) and the second sees 1 of 2 (50%). False confirms the callbacks run on
			// another thread.
			Assert.Equal( new[] { "a Uploading file 1 of 2 0% False", "b Uploading file 2 of 2 50% False" }, uploader.lstSeen );
			Assert.Empty( uploader.lstErrors );
		}

		[Fact]
		public void UploadErrorIsLoggedAndEndsTheBatch()
		{
			TestUploader uploader = Upload( new TestUploader { sFailOn = "b" }, "a", "b", "c" );
			// "a" is recorded, "b" throws and is logged, and "c" is never reached.
			Assert.Single( uploader.lstSeen );
			Assert.Equal( "disk full", Assert.Single( uploader.lstErrors ).Message );
		}

		[Fact]
		public void CancelButtonStopsAfterTheCurrentStream()
		{
			TestUploader uploader = Upload( new TestUploader { bClickCancel = true }, "a", "b", "c" );
			Assert.Empty( uploader.lstErrors );
			// Cancel is clicked during "a", so neither "b" nor "c" is uploaded, and cancelling
			// logs nothing.
			Assert.Single( uploader.lstSeen );
		}

		[Fact]
		public void ErrorLogRecordsShowsAndReleases()
		{
			// Empties anything earlier tests left in the shared log.
			MediaErrorLog.Release();
			Exception exShown = new Exception( "shown" );
			int nLoggedWhileOpen = -1;
			// Show stays blocked while its box is open, so a second thread has to find the box and
			// close it.
			Thread objCloser = new Thread( () =>
			{
				Form formBox = null;
				while ( formBox == null )
				{
					Thread.Sleep( 50 );
					foreach ( Form form in Application.OpenForms )
						formBox = form;
				}
				// While the box is open, the log holds only the logged exception, and Release
				// drains it.
				nLoggedWhileOpen = MediaErrorLog.Release().Length;
				formBox.Invoke( new MethodInvoker( formBox.Close ) );
			} );
			objCloser.Start();
			MediaErrorLog.Log( new Exception( "logged" ) );
			MediaErrorLog.Show( exShown );
			objCloser.Join();
			Assert.Equal( 1, nLoggedWhileOpen );
			// The shown exception is in the log only after its box closed; the next Release then
			// finds the log empty.
			Assert.Equal( new[] { exShown }, MediaErrorLog.Release() );
			Assert.Empty( MediaErrorLog.Release() );
		}

		[Fact]
		public void StreamDescribesUrlsAndFiles()
		{
			MediaStream stmUrl = new MediaStream( new Uri( "HTTP://Example.test/a%20b.png" ), "a b" );
			// The URL keeps its original case and escapes, and Filename defaults to the caption.
			Assert.Equal( "HTTP://Example.test/a%20b.png", stmUrl.URL );
			Assert.Equal( "a b", stmUrl.Caption );
			Assert.Equal( "a b", stmUrl.Filename );
			FileInfo objFile = new FileInfo( Path.Combine( Path.GetTempPath(), "c.JPG" ) );
			MediaStream stmFile = new MediaStream( objFile );
			Assert.Equal( new Uri( objFile.FullName ).AbsoluteUri, stmFile.URL );
			Assert.Equal( "c.JPG", stmFile.Caption );
			// The content type is taken from the extension regardless of case.
			Assert.Equal( "image/jpeg", stmFile.ContentType );
		}

		[Fact]
		public void StreamInformationKeysIgnoreCaseAndEmptyValuesRemove()
		{
			MediaStream stream = new MediaStream( new Uri( "custom:a" ), "a" );
			stream.SetInformation( "Title", "one" );
			Assert.Equal( "one", stream.GetInformation( "TITLE" ) );
			stream.SetInformation( "title", "two" );
			Assert.Equal( "two", stream.GetInformation( "Title" ) );
			// Setting an empty value removes the key, and reading a missing key returns an empty
			// string.
			stream.SetInformation( "TITLE", "" );
			Assert.Equal( string.Empty, stream.GetInformation( "title" ) );
		}

		[Fact]
		public void InvokePointDefaultsAndIcon()
		{
			MediaInvokePoint point = new MediaInvokePoint( "share" ) { Title = "Share it" };
			Assert.Equal( "Share it", point.ToString() );
			Assert.Equal( MediaInvokeGroup.ShareImages, point.SinkGroup );
			Assert.Equal( InvokeStreamDirection.None, point.Direction );
			point.SetIcon( new Bitmap( 2, 3 ) );
			// The icon is stored as BMP data, which starts with the bytes "BM".
			Assert.Equal( "BM", System.Text.Encoding.ASCII.GetString( point.IconData, 0, 2 ) );
		}
	}
}
