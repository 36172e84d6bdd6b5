/// <summary>
/// Holds an internal version string as a compile-time constant.
/// </summary>
internal class VersionInfo
{
    internal const string Version = "20112.192";

    public VersionInfo()
    {
    }
}
