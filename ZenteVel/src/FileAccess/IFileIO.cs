/*
 * Declares synchronous open, save, existence and delete calls, each in a form acting on the file
 * the object is tied to and a form taking an explicit path; saves return FileIoErrorEnum codes and
 * LastError exposes one.
 */
using System.IO;

namespace ZenteVel.FileAccess
{
    public interface IFileIO
    {
        MemoryStream OpenSync(string FilePath);

        MemoryStream OpenSync();

        FileIoErrorEnum SaveSync(Stream DataToSave);

        FileIoErrorEnum SaveSync(string FilePath, Stream DataToSave);

        FileIoErrorEnum LastError { get; }

        IFileIO New();

        bool Exists();

        bool Exists(string FilePath);

        void Delete();

        void Delete(string FilePath);
    }
}
