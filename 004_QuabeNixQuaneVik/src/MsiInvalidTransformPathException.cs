/*
 * Reports a failure to apply transforms, passing the computer name, a fixed message that asks for
 * the transform paths to be checked and the file name to FileException; the class is marked
 * serializable.
 */
namespace QuabeNix.QuaneVik
{
    using System;
    using QuabeNix.Foundation;
    using QuabeNix.Runner;

    [Serializable]
    public class MsiInvalidTransformPathException : FileException
    {
        public MsiInvalidTransformPathException(string computerName, string fileName)
            : base(
                computerName,
                "There was an error applying transforms. Verify that the specified transform paths are valid.",
                fileName)
        {
        }
    }
}
