/*
 * Signals that the runner was aborted on the named computer, using a fixed message.
 */
namespace QuabeNix.Runner
{
    public class AbortedException : RunnerException
    {
        public AbortedException(string computerName)
			: base(computerName, "Runner aborted")
        {
        }
    }
}
