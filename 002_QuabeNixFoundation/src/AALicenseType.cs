/*
 * Lists license kinds, with Invalid as the zero default value.
 */
using JetBrains.Annotations;

namespace QuabeNix.Foundation
{
    public enum AALicenseType
    {
        Invalid,
        Trial,
        Full,
        Beta
    }
}
