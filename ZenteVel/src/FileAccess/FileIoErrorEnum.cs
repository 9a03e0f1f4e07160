/*
 * File I/O outcomes: NoError is -1, and the failure kinds carry explicit values 0 to 6.
 */
namespace ZenteVel.FileAccess
{
    public enum FileIoErrorEnum
    {
        NoError = -1,
        PathNull = 0,
        PathInvalidString = 1,
        DirectoryInvalid = 2,
        PathTooLong = 3,
        NotAuthorized = 4,
        FileNotFound = 5,
        FileOpenInAnotherProcess = 6
    }
}
