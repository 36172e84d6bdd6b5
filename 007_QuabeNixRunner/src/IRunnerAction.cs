namespace QuabeNix.Runner
{
    /// <summary>
    /// One job a <see cref="RemoteRunner"/> runs on its computer: names the files to copy, gives the command line and checks the
    /// return code.
    /// </summary>
    public interface IRunnerAction
    {
        string CommandText { get; }

        bool IgnoreError { get; }

        void Copy(RemoteRunner target);

        void Verify(RemoteRunner target);
    }
}
