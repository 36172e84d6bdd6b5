/*
 * Reports that a computer name could not be resolved, keeping the underlying failure as the inner
 * exception.
 */
using System;

namespace QuabeNix.Runner
{
    public class ComputerNotFoundException : RunnerException
    {
        public ComputerNotFoundException(string computerName, Exception inner)
            : base(computerName, "Computer name could not be found", inner)
        {
        }
    }
}
