/*
 * Enumerates operations that can be requested for an MSI package, defaulting to Install.
 */
using QuabeNix.Foundation;

namespace QuabeNix.QuaneVik {
	public enum MsiOperation {
		Install,
		Uninstall,
		Repair
	}
}
