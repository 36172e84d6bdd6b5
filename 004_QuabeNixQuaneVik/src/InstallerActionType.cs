/*
 * Classifies an installer action; the zero default Invalid marks an unset type.
 */
namespace QuabeNix.QuaneVik {
	public enum InstallerActionType {
		Invalid,
		Package,
		Command,
	}
}
