using QuabeNix.Foundation;

namespace QuabeNix.Runner
{
    public enum RunnerStage
    {
        Queued,
        Connecting,
        [EnumDisplay("Copying Files")]
        CopyingFiles,
        [EnumDisplay("Starting Service")]
        StartingService,
        Running,
        [EnumDisplay("Cleaning Up")]
        CleaningUp,
        Finished,
    }
}
