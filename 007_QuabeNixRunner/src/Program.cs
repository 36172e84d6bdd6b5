using System.ServiceProcess;

namespace QuabeNix.Runner
{
    internal static class Program
    {
        /// <summary>
        /// Entry point of the runner service that <see cref="RemoteRunner"/> installs on the target computer.
        /// </summary>
        private static void Main()
        {
            ServiceBase.Run(new RunnerService());
        }
    }
}
