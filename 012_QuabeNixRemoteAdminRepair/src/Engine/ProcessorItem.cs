/*
 * Base for every test and repair step. Run calls the subclass's Execute and records and logs any
 * exception instead of throwing it. It then marks the item finished, so callers inspect Error
 * afterwards.
 */
namespace QuabeNix.RemoteAdminRepair.Engine {

	using QuabeNix.Foundation;
	using System;

	internal abstract class ProcessorItem {

		internal Exception Error { get; private set; }

		internal bool Finished { get; private set; }

		protected abstract void Execute();

		protected internal virtual void Cleanup() { }

		internal void Run() {

			try {

				Execute();
			}
			catch (Exception e) {

				Error = e;
				Log.Current.Error(e);
			}

			// Set whether Execute succeeded or failed.
			Finished = true;
		}

		protected internal abstract string GetHelpTopic();
		protected internal abstract string GetTitle();
	}
}
