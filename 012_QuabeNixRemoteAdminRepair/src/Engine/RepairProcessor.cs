/*
 * Runs a fixed list of repairs and reports the ones whose Run recorded an exception.
 */
namespace QuabeNix.RemoteAdminRepair.Engine {

	using System.Linq;

	internal class RepairProcessor : Processor {

		public RepairProcessor(Repair[] repairs) {

            AddItems(repairs);
		}

		public Repair[] GetFailedRepairs() {

			return GetItems()
				.Cast<Repair>()
				.Where(item => item.Error != null)
				.ToArray();
		}
	}
}
