/*
 * Enumerates deployment states; Queued is the default, being member zero.
 */
using QuabeNix.Foundation;

namespace QuabeNix.QuaneVik {
	public enum DeploymentStatus {
		Queued,
		Running,
		Finished,
	}
}
