namespace ZenteVel.FileAccess
{
    public interface IFileIoFactory
    {
        /// <summary>
        /// Creates a new file access object that is not tied to any file.
        /// </summary>
        IFileIO Create();

        /// <summary>
        /// Creates a new file access object that is tied to a specific file.
        /// All subsequent file commands will act on the file specified by this method.
        /// </summary>
        IFileIO Create(string FilePath);
    }
}
