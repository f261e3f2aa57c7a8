/*
 * Outcome categories for account verification; Successfully is 0, the default value.
 */
namespace Shared.Core
{
    public enum VerificationExceptions
    {
        Successfully,
        InvalidCredentialsException,
        WebException,
        PipeChannel,
        Other
    }
}
