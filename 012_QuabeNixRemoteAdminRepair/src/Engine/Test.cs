/*
 * Base for diagnostic tests. Execute records the repairs it finds needed through AddRepair, and
 * GetRepairs returns a copy of that list.
 */
namespace QuabeNix.RemoteAdminRepair.Engine {

	using System.Collections.Generic;

	internal abstract class Test : ProcessorItem {

		private readonly List<Repair> _repairs = new List<Repair>();

		protected Test(TestProcessor processor) {

			Processor = processor;
		}

		protected TestProcessor Processor { get; private set; }

		protected void AddRepair(Repair repair) {

			_repairs.Add(repair);
		}

		public Repair[] GetRepairs() {

			return _repairs.ToArray();
		}
	}
}
