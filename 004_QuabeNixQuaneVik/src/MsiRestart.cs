/*
 * Enumerates MSI restart choices; NotSet carries an EnumDisplay label "(not set)".
 */
using QuabeNix.Foundation;

namespace QuabeNix.QuaneVik {
	public enum MsiRestart {
		Never,
		Prompt,
		Always,
		[EnumDisplay( "(not set)" )]
		NotSet,
	}
}
