using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Resources;
using System.Xml.XPath;
using ZenteVel.FileAccess;
using ZenteVel.Logging;
using Log = ZenteVel.Logging.Log;

namespace EvlaLinConfigurator.Library.IO
{
    /// <summary>
    /// File access wrapper that turns exceptions into a FileIoErrorEnum kept in LastError instead
    /// of throwing; each Load, Save or Delete resets that value first.
    /// </summary>
    public class FileIO : IFileIO, IFileIoFactory
    {
        private String _FilePath;

        private FileIoErrorEnum _LastError;

        internal static bool DoesFileExist(String FilePath)
        {
            return File.Exists(FilePath);
        }

        /// <summary>
        /// Returns true as soon as any one path exists, not only when all of them do; an empty list
        /// gives false.
        /// </summary>
        internal static bool DoFilesExist(List<String> FilePaths)
        {
            foreach (String FilePath in FilePaths)
                if (DoesFileExist(FilePath)) return true;
            return false;
        }

        /// <summary>
        /// Each invalid character is turned into a one-character string and searched for in the
        /// name; a null name throws rather than returning false.
        /// </summary>
        internal static bool InvalidCharsInFileName(String FileName)
        {
            var InvalidFileNameChars = Path.GetInvalidFileNameChars();
            foreach (char Ch in InvalidFileNameChars)
                if (FileName.Contains(Ch.ToString()))
                    return true;
            return false;
        }

        internal static bool InvalidCharsInFileNames(List<String> FileNames)
        {
            foreach (String FileName in FileNames)
                if (InvalidCharsInFileName(FileName)) return true;
            return false;
        }

        internal static void SaveTo(Stream Str, String FilePath)
        {
            var LpuFile = new FileIO(FilePath);
            LpuFile.Save(Str, FilePath);
        }

        public FileIO()
        {
        }

        internal FileIO(String Directory, String FileName, String Extension)
        {
            // The path is built as Directory, then "//", then the name, a dot and the extension,
            // so "C:\\Cfg", "unit", "xml" gives "C:\\Cfg//unit.xml".
            _FilePath = Directory + "//" + FileName + "." + Extension;
        }

        internal FileIO(String FilePath)
        {
            _FilePath = FilePath;
        }

        internal String FilePath => _FilePath;

        internal String Directory
        {
            get
            {
                var File = new FileInfo(_FilePath);
                return File.DirectoryName;
            }
        }

        internal String FileName
        {
            get
            {
                var File = new FileInfo(_FilePath);
                // Every occurrence of the extension text is removed, not only the trailing one, so
                // "a.xml.xml" yields "a".
                var FName = File.Name.Replace(File.Extension, "");
                return FName;
            }
        }

        internal String FileExtension
        {
            get
            {
                var File = new FileInfo(_FilePath);
                return File.Extension.Replace(".", "");
            }
        }

        /// <summary>
        /// Returns the whole file in a MemoryStream, or null on failure with LastError set; a null
        /// path also returns null but reports Success.
        /// </summary>
        internal MemoryStream Load()
        {
            // Unknown acts as the no-error marker here: the finally block treats any other value
            // as a failure, so a successful load leaves LastError at Unknown.
            _LastError = FileIoErrorEnum.Unknown;
            if (FilePath == null)
            {
                _LastError = FileIoErrorEnum.Success;
                return null;
            }

            FileStream FileStr = null;
            MemoryStream MemStr = null;
            try
            {
                FileStr = File.OpenRead(FilePath);
                MemStr = new MemoryStream();
                // The buffer is sized to the file length before reading into GetBuffer, so the
                // stream is positioned at zero and holds exactly the bytes read by this single
                // Read call.
                MemStr.SetLength(FileStr.Length);
                // The length is cast to int, so files of 2 GB or more cannot be held by this path.
                FileStr.Read(MemStr.GetBuffer(), 0, (int) MemStr.Length);
            }
            catch (ArgumentException)
            {
                _LastError = FileIoErrorEnum.PathIsEmptyStringOrInvalidCharacter;
            }
            catch (PathTooLongException)
            {
                _LastError = FileIoErrorEnum.PathExceedsMaximumSystemDefinedLength;
            }
            catch (DirectoryNotFoundException)
            {
                _LastError = FileIoErrorEnum.DirectoryNotFound;
            }
            catch (UnauthorizedAccessException)
            {
                _LastError = FileIoErrorEnum.Unauthorised;
            }
            catch (FileNotFoundException)
            {
                _LastError = FileIoErrorEnum.FileNoteFound;
            }
            catch (NotSupportedException)
            {
                _LastError = FileIoErrorEnum.PathIsEmptyStringOrInvalidCharacter;
            }
            catch (IOException Ex)
            {
                _LastError = FileIoErrorEnum.IoError;
                Log.Logger.LogEvent(LogEventType.Error, 0, "FileIo>Load. Error opening file: " + Ex.Message);
            }
            finally
            {
                if (FileStr != null)
                    FileStr.Close();
                // On any recorded error the partly filled stream is dropped so callers see only
                // null.
                if (_LastError != FileIoErrorEnum.Unknown)
                {
                    MemStr = null;
                    Log.Logger.LogEvent(LogEventType.Error, 0, "FileIo>Load. Error opening file: " + _LastError);
                }
            }

            return MemStr;
        }

        internal void Save(MemoryStream Stream)
        {
            Save(Stream, FilePath);
        }

        /// <summary>
        /// Overwrites or creates the file at the given path, ignoring the stored path, and returns
        /// the resulting error; Unknown again means no error.
        /// </summary>
        internal FileIoErrorEnum Save(Stream Str, String FilePath)
        {
            _LastError = FileIoErrorEnum.Unknown;
            FileStream FileStr = null;
            try
            {
                FileStr = new FileStream(FilePath, FileMode.Create, FileAccess.Write);
                // Copying starts from the source stream's current position, so callers must rewind
                // it first; the buffer size equals the stream length, and a zero-length stream
                // makes this call throw an argument exception.
                Str.CopyTo(FileStr, (int) Str.Length);
            }
            catch (ArgumentException)
            {
                _LastError = FileIoErrorEnum.PathIsEmptyStringOrInvalidCharacter;
            }
            catch (PathTooLongException)
            {
                _LastError = FileIoErrorEnum.PathExceedsMaximumSystemDefinedLength;
            }
            catch (DirectoryNotFoundException)
            {
                _LastError = FileIoErrorEnum.DirectoryNotFound;
            }
            catch (UnauthorizedAccessException)
            {
                _LastError = FileIoErrorEnum.Unauthorised;
            }
            catch (FileNotFoundException)
            {
                _LastError = FileIoErrorEnum.FileNoteFound;
            }
            catch (NotSupportedException)
            {
                _LastError = FileIoErrorEnum.PathIsEmptyStringOrInvalidCharacter;
            }
            catch (IOException Ex)
            {
                _LastError = FileIoErrorEnum.IoError;
                Log.Logger.LogEvent(LogEventType.Error, 0, "FileIo>Save. Error opening file: " + Ex.Message);
            }
            finally
            {
                if (FileStr != null)
                    FileStr.Close();
                if (_LastError != FileIoErrorEnum.Unknown)
                    Log.Logger.LogEvent(LogEventType.Error, 0, "FileIo>Save. Error saving to file: " + _LastError);
            }

            return _LastError;
        }

        public FileIoErrorEnum LastError => _LastError;

        public MemoryStream OpenSync()
        {
            return Load();
        }

        /// <summary>
        /// Replaces the stored path, so later calls without a path, such as SaveSync or Delete, use
        /// this one.
        /// </summary>
        public MemoryStream OpenSync(String FilePath)
        {
            _FilePath = FilePath;
            return Load();
        }

        public FileIoErrorEnum SaveSync(Stream DataToSave)
        {
            return Save(DataToSave, _FilePath);
        }

        public FileIoErrorEnum SaveSync(String FilePath, Stream DataToSave)
        {
            return Save(DataToSave, FilePath);
        }

        public IFileIO New()
        {
            return new FileIO();
        }

        public bool Exists()
        {
            return File.Exists(_FilePath);
        }

        public bool Exists(string FilePath)
        {
            return File.Exists(FilePath);
        }

        /// <summary>
        /// File.Delete does not throw when the file is missing, so that case ends with LastError
        /// still Unknown.
        /// </summary>
        public void Delete()
        {
            _LastError = FileIoErrorEnum.Unknown;
            try
            {
                File.Delete(_FilePath);
            }
            catch (ArgumentException)
            {
                _LastError = FileIoErrorEnum.PathIsEmptyStringOrInvalidCharacter;
            }
            catch (PathTooLongException)
            {
                _LastError = FileIoErrorEnum.PathExceedsMaximumSystemDefinedLength;
            }
            catch (DirectoryNotFoundException)
            {
                _LastError = FileIoErrorEnum.DirectoryNotFound;
            }
            catch (UnauthorizedAccessException)
            {
                _LastError = FileIoErrorEnum.Unauthorised;
            }
            catch (NotSupportedException)
            {
                _LastError = FileIoErrorEnum.PathIsEmptyStringOrInvalidCharacter;
            }
            catch (IOException ex)
            {
                _LastError = FileIoErrorEnum.IoError;
                Log.Logger.LogEvent(LogEventType.Error, 0, "FileIo>Delete Error opening file: " + ex.Message);
            }


            // Logs the stored path's property rather than the local, which here point to the same
            // value.
            if (_LastError != FileIoErrorEnum.Unknown)
                Log.Logger.LogEvent(LogEventType.Error, 0, "FileIo>Delete. Error deleting file: " + _LastError+" FilePath: "+FilePath);
        }

        public void Delete(string FilePath)
        {
            _LastError = FileIoErrorEnum.Unknown;
            try
            {
                File.Delete(FilePath);
            }
            catch (ArgumentException)
            {
                _LastError = FileIoErrorEnum.PathIsEmptyStringOrInvalidCharacter;
            }
            catch (PathTooLongException)
            {
                _LastError = FileIoErrorEnum.PathExceedsMaximumSystemDefinedLength;
            }
            catch (DirectoryNotFoundException)
            {
                _LastError = FileIoErrorEnum.DirectoryNotFound;
            }
            catch (UnauthorizedAccessException)
            {
                _LastError = FileIoErrorEnum.Unauthorised;
            }
            catch (NotSupportedException)
            {
                _LastError = FileIoErrorEnum.PathIsEmptyStringOrInvalidCharacter;
            }
            catch (IOException ex)
            {
                _LastError = FileIoErrorEnum.IoError;
                Log.Logger.LogEvent(LogEventType.Error, 0, "FileIo>Delete-FilePath. Error opening file: " + ex.Message);
            }


            if (_LastError != FileIoErrorEnum.Unknown)
                Log.Logger.LogEvent(LogEventType.Error, 0, "FileIo>Delete-FilePath. Error deleting file: " + _LastError+" FilePath: "+FilePath);
        }

        public IFileIO Create()
        {
            return new FileIO();
        }

        public IFileIO Create(string FilePath)
        {
            return new FileIO(FilePath);
        }
    }
}
