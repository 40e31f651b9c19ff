/*
 * Runs a given action when disposed explicitly; the finalizer path skips it.
 */
using System;

namespace StreamLib.Scheduling
{
   public class DisposeActionToken : IDisposable
   {
		private readonly Action disposeAction;
		private volatile bool disposed;

		public DisposeActionToken(Action disposeAction)
		{
			this.disposed = false;
			this.disposeAction = disposeAction;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		~DisposeActionToken()
		{
			Dispose(false);
		}
		private void Dispose(bool disposing)
		{
			// A repeated Dispose returns here without running the action again, and a null action
			// is allowed.
			if(!disposing || disposed)
			{
				return;
			}

			disposed = true;

			if(disposeAction != null)
			{
				disposeAction();
			}
		}
   }
}
