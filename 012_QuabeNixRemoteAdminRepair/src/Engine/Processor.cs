namespace QuabeNix.RemoteAdminRepair.Engine {

	using QuabeNix.Foundation;
	using System;
	using System.Collections.Generic;

	internal abstract class Processor {

		private readonly List<ProcessorItem> _items = new List<ProcessorItem>();

		private volatile bool _aborted;

		protected void AddItems(params ProcessorItem[] items) {

			_items.AddRange(items);
		}

		internal IEnumerable<ProcessorItem> GetItems() {

			return _items.ToArray();
		}

		// Runs the items in order, stopping before the next item once Abort is called, then cleans up every item.
		internal void Run() {

			try {

				foreach (var item in _items) {

					if (_aborted) {

						break;
					}

					item.Run();
				}
			}
			finally {

				foreach (var item in _items) {

					try {

						item.Cleanup();
					}
					catch (Exception e) {

						Log.Current.Error(e);
					}
				}
			}
		}

		// Called from another thread while Run is busy.
		internal void Abort() {

			_aborted = true;
		}
	}
}
