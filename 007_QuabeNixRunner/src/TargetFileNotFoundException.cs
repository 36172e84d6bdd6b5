/*
 * Reports that the file is missing on the named computer, with a fixed message.
 */
namespace QuabeNix.Runner
{
    public class TargetFileNotFoundException : RunnerException
    {
		public TargetFileNotFoundException(string computerName)
			: base(computerName, "File not found on target computer")
		{
		}
    }
}
