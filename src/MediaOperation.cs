/*
 * Provides an abstract base for a controller's long-running job. Start runs DoWork on a new STA
 * thread, and nState records New, Running, Completed or Failed for MediaController to poll. An
 * exception from DoWork stores its message and posts a LogErrorMessage, while a thread abort
 * records failure as "Operation canceled". Cancel sets bCancel, calls OnCancel, then waits up to
 * five seconds before aborting. The form helpers let the worker close or raise a form owned by
 * another thread.
 */
using System;

using System.Threading;
using System.Windows.Forms;


namespace Obvivia.Interfaces.MediaExchange
{
	public abstract class MediaOperation
	{
		protected MediaController controller = null;
		protected MediaOperationState nState = MediaOperationState.New;
		protected Thread objThread = null;
		protected bool bCancel = false;
		private string sOperationID = null;
		protected string sFailReason = string.Empty;
		protected MediaStream[] lstResults = new MediaStream[ 0 ];

		protected MediaOperation( MediaController Host, string TargetID )
		{
			controller = Host;
			sOperationID = TargetID;
		}

		public void Start()
		{
			try
			{
				objThread = new Thread( new ThreadStart( MainThread ) );
				objThread.Name = controller.ControllerName + " operation thread";
				// Single-threaded apartment, so forms and COM-based controls created inside DoWork
				// can run on this thread.
				objThread.SetApartmentState( ApartmentState.STA );
				objThread.Start();
			}
			catch ( Exception ex )
			{
				// A thread that fails to start is marked Failed before the exception reaches
				// StartInvoke or StartStream.
				nState = MediaOperationState.Failed;
				sFailReason = ex.Message;
				objThread = null;
				throw ex;
			}
		}

		public string OperationID
		{
			get { return sOperationID; }
		}

		public MediaOperationState CurrentState
		{
			get { return nState; }
		}

		public string ReasonForFailure
		{
			get { return sFailReason; }
		}

		public MediaStream[] Results
		{
			// Callers get an empty array rather than null, even if a subclass set lstResults to
			// null.
			get { if ( lstResults == null ) return new MediaStream[ 0 ];
				return lstResults; }
		}

		public virtual void Show()
		{
			// override to show form or something
		}		

		public void Cancel()
		{
			try
			{				
				bCancel = true;
				OnCancel();

				Thread objCurrent = objThread;
				if ( ( objThread != null ) && ( !objCurrent.Join( 5000 ) ) )
				{	// force abort
					objCurrent.Abort();
				}
			}
			catch ( Exception ex )
			{
				sFailReason = ex.Message;
				nState = MediaOperationState.Failed;
				controller.PostMessageToHost( new LogErrorMessage( ex, true ) );
			}
		}

		protected abstract void OnCancel();

		protected abstract void DoWork();

		private void MainThread()
		{
			try
			{
				nState = MediaOperationState.Running;
				DoWork();
				nState = MediaOperationState.Completed;
			}
			catch ( ThreadAbortException )
			{
				// An abort from Cancel ends here, so the host later receives a failed
				// OperationComplete instead of a LogError.
				sFailReason = "Operation canceled";
				nState = MediaOperationState.Failed;
			}
			catch ( Exception ex )
			{
				sFailReason = ex.Message;
				// Posted before the state changes, so the host gets the error before the failed
				// OperationComplete that polling makes of it.
				controller.PostMessageToHost( new LogErrorMessage( ex, true ) );
				nState = MediaOperationState.Failed;
			}
			finally
			{
				objThread = null;
			}
		}

		private void WaitForHandle( Form Target )
		{
			// Polls every 100 ms for up to 15 seconds, about 150 checks, then throws. The helpers
			// catch that exception.
			DateTime dteCutOff = DateTime.Now.AddSeconds( 15 );
			while ( !Target.IsHandleCreated )
			{
				Thread.Sleep( 100 );
				if ( dteCutOff < DateTime.Now )
					throw new Exception("Requested form has not initialized correctly");
			}
		}

		#region Form Helpers
		private delegate void CrossThreadFormCloseHandler( Form Target );

		protected void HelperCloseForm( Form Target )
		{
			try
			{
				if ( Target == null )
					return;
				if ( Target.IsDisposed )
					return;
				WaitForHandle( Target );

				CrossThreadFormCloseHandler objCross = new CrossThreadFormCloseHandler( CrossThreadCloseForm );
				// Invoke runs the close on the form's own UI thread and blocks until it returns.
				// Any failure is swallowed by the catch.
				Target.Invoke( objCross, Target );
			}
			catch
			{ // do nothing
			}
		}

		protected void HelperShowForm( Form Target )
		{
			try
			{
				if ( Target == null )
					return;
				if ( Target.IsDisposed )
					return;
				WaitForHandle( Target );

				CrossThreadFormCloseHandler objCross = new CrossThreadFormCloseHandler( CrossThreadShowForm );
				Target.Invoke( objCross, Target );
			}
			catch
			{ // ignore
			}
		}

		private void CrossThreadCloseForm( Form Target )
		{
			Target.Close();
		}

		private void CrossThreadShowForm( Form Target )
		{
			Target.BringToFront();
			Target.Activate();
		}
		#endregion
	}
}
