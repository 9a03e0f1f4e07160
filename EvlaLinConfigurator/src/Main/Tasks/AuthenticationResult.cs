/*
 * Outcome of an authentication attempt: success, too many wrong guesses, or user cancel.
 */
namespace EvlaLinConfigurator.Main.Tasks
{
    public enum AuthenticationResult
    {
        Authenticated,
        ExceededGuesses,
        UserCanceled
    }
}
