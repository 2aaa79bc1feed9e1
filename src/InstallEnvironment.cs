/*
 * Exposes one setup flag whose value is fixed when the type initializes.
 */
using System.ServiceProcess;
using Microsoft.CodeAnalysis;

namespace SetupHelper;

class InstallEnvironment
{
    /// <summary>
    /// Parsing this literal always succeeds with true, so the flag is always true.
    /// </summary>
    public static readonly bool IsNet6 = bool.TryParse("True", out var isNet6) && isNet6;
}
