/*
 * Reports that .NET is missing on the target and records whether that target is Windows Server
 * 2008 R2.
 */
using System;

namespace QuabeNix.Runner
{
    [Serializable]
    public class DotNetNotInstalledException : RunnerException
    {
        public DotNetNotInstalledException(string computerName, bool isServer2008R2)
			: base(computerName, ".NET is not installed on the target")
        {
            IsServer2008R2 = isServer2008R2;
        }

        public bool IsServer2008R2 { get; private set; }
    }
}
