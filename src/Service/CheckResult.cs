namespace SetupHelper.Service
{
    /// <summary>
    /// The outcome of a check or an install step, with the message to show when it failed.
    /// </summary>
    public class CheckResult
    {
        public static readonly CheckResult Success = new CheckResult(true, string.Empty);

        public bool IsValid { get; }

        public string ErrorMessage { get; }

        public CheckResult(bool isValid, string errorMessage)
        {
            IsValid = isValid;
            ErrorMessage = errorMessage;
        }
    }
}
