/*
 * Whether a warning's button ends the setup or moves on to a given screen.
 */
namespace SetupHelper.Views
{
    public enum NextStepType
    {
        Cancel,
        Continue
    }
}
