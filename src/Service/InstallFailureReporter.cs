/*
 * Logs a failed runtime install with its version and message; when no error code is known, "n/a"
 * is written instead.
 */
namespace SetupHelper.Service
{
    public static class InstallFailureReporter
    {
        public static void Report(int? errorCode, string errorMessage, string runtimeVersion)
        {
            Logger.Log(typeof(InstallFailureReporter).FullName,
                $"Install of runtime {runtimeVersion} failed. ErrorCode={(errorCode.HasValue ? errorCode.Value.ToString() : "n/a")}. {errorMessage}");
        }
    }
}
