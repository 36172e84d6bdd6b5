/*
 * Reports that an installer file could not be opened, passing the computer name, a fixed message
 * and the file name to FileException, and is marked serializable.
 */
namespace QuabeNix.QuaneVik
{
    using System;
    using QuabeNix.Foundation;
    using QuabeNix.Runner;

    [Serializable]
    public class MsiCannotOpenFileException : FileException
    {
        public MsiCannotOpenFileException(string computerName, string fileName)
            : base(computerName, "Installer file could not be opened", fileName)
        {
        }
    }
}
