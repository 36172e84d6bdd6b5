/*
 * Enumerates package kinds, named like common installer and script file extensions.
 */
using QuabeNix.Foundation;

namespace QuabeNix.QuaneVik {
	public enum PackageKind {
		Exe,
		Cmd,
		Msi,
		Msu,
		Msp,
		Vbs,
		Ps1,
		Reg,
	}
}
