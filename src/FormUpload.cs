/*
 * Shows a modal progress dialog that uploads an array of MediaStream items one at a time on a
 * worker thread through an IMediaUploader, while a WinForms timer on the UI thread updates the
 * label and progress bar. The worker and timer share nOffset, bUpdateMessage and objThread. When
 * the worker clears objThread on exit, the next tick closes the dialog with DialogResult.OK.
 * Cancel sets a flag that is checked before each stream, then waits up to five seconds before
 * aborting the worker.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace Obvivia.Interfaces.MediaExchange
{
	public class FormUpload : Form
	{
		private System.ComponentModel.IContainer components = null;
		private Label labelMessage;
		private ProgressBar progressBar1;
		private Button buttonCancel;
		private System.Windows.Forms.Timer timer1;

		private IMediaUploader uploader = null;
		private MediaStream[] lstStreams = new MediaStream[ 0 ];
		private int nOffset;
		private bool bUpdateMessage = true;
		private Thread objThread = null;
		private bool bCancel = false;

		public FormUpload()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if ( disposing && ( components != null ) )
				components.Dispose();
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			labelMessage = new Label();
			progressBar1 = new ProgressBar();
			buttonCancel = new Button();
			timer1 = new System.Windows.Forms.Timer( components );
			SuspendLayout();

			labelMessage.Location = new System.Drawing.Point( 12, 9 );
			labelMessage.Name = "labelMessage";
			labelMessage.Size = new System.Drawing.Size( 452, 21 );
			labelMessage.TabIndex = 4;
			labelMessage.Text = "<message>";
			labelMessage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

			progressBar1.Location = new System.Drawing.Point( 12, 33 );
			progressBar1.Name = "progressBar1";
			progressBar1.Size = new System.Drawing.Size( 436, 22 );
			progressBar1.TabIndex = 5;

			buttonCancel.DialogResult = DialogResult.Cancel;
			buttonCancel.Location = new System.Drawing.Point( 364, 66 );
			buttonCancel.Name = "buttonCancel";
			buttonCancel.Size = new System.Drawing.Size( 84, 24 );
			buttonCancel.TabIndex = 6;
			buttonCancel.Text = "Cancel";
			buttonCancel.UseVisualStyleBackColor = true;
			buttonCancel.Click += new EventHandler( buttonCancel_Click );

			timer1.Tick += new EventHandler( timer1_Tick );

			AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new System.Drawing.Size( 458, 100 );
			Controls.Add( buttonCancel );
			Controls.Add( progressBar1 );
			Controls.Add( labelMessage );
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "FormUpload";
			ShowIcon = false;
			StartPosition = FormStartPosition.CenterScreen;
			Text = "Uploading to facebook...";
			ResumeLayout( false );
		}

		// shuttles the work to genuine upload method
		public void Upload( string TargetName, IMediaUploader Uploader, MediaStream[] Streams )
		{
			uploader = Uploader;
			lstStreams = Streams;
			nOffset = 0;
			Text = string.Format( "Uploading to {0}...", TargetName );
			labelMessage.Text = "Starting upload...";

			objThread = new Thread( new ThreadStart( MainThread ) );
			objThread.Name = TargetName + "upload";
			objThread.Start();

			timer1.Start();
			// Blocks until the timer sets DialogResult, which happens once the worker thread has
			// ended.
			this.ShowDialog();
		}

		// allows external cancel
		public void Cancel()
		{
			bCancel = true;
			try
			{
				Thread objCurrent = objThread;
				if ( ( objCurrent != null ) && ( !objCurrent.Join( 5000 ) ) )
					objCurrent.Abort();
			}
			finally
			{
				objThread = null;
			}
		}

		// performs work in different thread
		private void MainThread()
		{
			try
			{
				// nOffset is a field rather than a local so that the timer can read which stream
				// is in progress.
				for ( nOffset = 0; nOffset < lstStreams.Length; ++nOffset )
				{					
					if ( bCancel )
						break;

					bUpdateMessage = true;
					uploader.Upload( lstStreams[ nOffset ] );
				}
			}
			catch ( Exception exUploadFail )
			{
				// An exception ends the loop, so the streams after the failing one are not
				// uploaded.
				uploader.LogError( exUploadFail );
			}
			finally
			{
				objThread = null;
			}
		}

		// closes window, handles process to show us
		private void timer1_Tick( object sender, EventArgs e )
		{
			if ( bUpdateMessage )
			{ // time to update message
				bUpdateMessage = false;
				// Example with 3 streams and nOffset 1: the label reads "Uploading file 2 of 3"
				// and the bar is set to 100/3 = 33. The length check avoids dividing by zero when
				// no streams were given.
				labelMessage.Text = string.Format( "Uploading file {0} of {1}", nOffset + 1, lstStreams.Length );
				if ( lstStreams.Length > 0 )
					progressBar1.Value = ( nOffset * 100 ) / lstStreams.Length;
			}

			if ( objThread == null )
			{ // work thread exited
				DialogResult = DialogResult.OK;
			}
		}

		private void buttonCancel_Click( object sender, EventArgs e )
		{
			Cancel();
		}
	}
}
