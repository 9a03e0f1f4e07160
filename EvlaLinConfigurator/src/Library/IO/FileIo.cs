/*
 * Wraps file access behind error codes instead of exceptions: Load reads a whole file into a
 * rewound MemoryStream, Save writes a stream to a path, and Delete removes a file. Each of these
 * resets the shared LastError, maps caught exceptions to a FileIoErrorEnum value and logs
 * failures. The instance keeps one stored path, set by a constructor or by OpenSync(path), which
 * Load, the one-argument SaveSync, Exists() and Delete() use; the other overloads that take a path
 * leave it unchanged. Static helpers check existence and forbidden file-name characters over
 * lists, and New/Create hand out fresh instances through the factory interface.
 */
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
    public class FileIO : IFileIO, IFileIoFactory
    {
        /// <summary>
        /// Stored path used by the parameterless operations; it is null after the parameterless
        /// constructor, in which case Load returns null.
        /// </summary>
        private String _FilePath;

        /// <summary>
        /// Outcome of the most recent Load, Save or Delete; each of them resets it to NoError
        /// first, so a result never carries over from an earlier call.
        /// </summary>
        private FileIoErrorEnum _LastError;

        internal static bool DoesFileExist(String FilePath)
        {
            return File.Exists(FilePath);
        }

        /// <summary>
        /// Returns true as soon as one path exists; an empty list gives false.
        /// </summary>
        internal static bool DoFilesExist(List<String> FilePaths)
        {
            foreach (String FilePath in FilePaths)
                if (DoesFileExist(FilePath)) return true;
            return false;
        }

        /// <summary>
        /// Tests each character the platform forbids in file names and returns true at the first
        /// one found in the name; an empty name gives false.
        /// </summary>
        internal static bool InvalidCharsInFileName(String FileName)
        {
            var InvalidFileNameChars = Path.GetInvalidFileNameChars();
            foreach (char Ch in InvalidFileNameChars)
                if (FileName.Contains(Ch.ToString()))
                    return true;
            return false;
        }

        /// <summary>
        /// True when any name holds a forbidden character; an empty list gives false.
        /// </summary>
        internal static bool InvalidCharsInFileNames(List<String> FileNames)
        {
            foreach (String FileName in FileNames)
                if (InvalidCharsInFileName(FileName)) return true;
            return false;
        }

        /// <summary>
        /// Saves through a new instance bound to FilePath; failures are only logged, since the
        /// error code Save returns is not passed back.
        /// </summary>
        internal static void SaveTo(Stream Str, String FilePath)
        {
            new FileIO(FilePath).Save(Str, FilePath);
        }

        public FileIO()
        {
        }

        /// <summary>
        /// Example: ("out", "cfg", "xml") gives "out//cfg.xml"; the extension is expected without
        /// its dot.
        /// </summary>
        internal FileIO(String Directory, String FileName, String Extension)
        {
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
                // Only the trailing extension is removed, so "a.xml.xml" yields "a.xml".
                return Path.GetFileNameWithoutExtension(File.Name);
            }
        }

        internal String FileExtension
        {
            get
            {
                var File = new FileInfo(_FilePath);
                // FileInfo.Extension includes the leading dot, which Replace removes: "a.xml"
                // gives "xml", and a name without an extension gives an empty string.
                return File.Extension.Replace(".", "");
            }
        }

        /// <summary>
        /// Returns the whole file in a MemoryStream, or null on failure with LastError set; a null
        /// path also returns null but reports NoError.
        /// </summary>
        internal MemoryStream Load()
        {
            // The finally block treats any value other than NoError as a failure, so a successful
            // load leaves LastError at NoError.
            _LastError = FileIoErrorEnum.NoError;
            if (FilePath == null)
            {
                _LastError = FileIoErrorEnum.NoError;
                return null;
            }

            // Declared outside the try so the finally block can close the file and drop the
            // stream.
            FileStream FileStr = null;
            MemoryStream MemStr = null;
            // PathTooLongException, DirectoryNotFoundException and FileNotFoundException derive
            // from IOException and are caught before it, so only other I/O failures, such as
            // sharing violations, become FileOpenInAnotherProcess.
            try
            {
                FileStr = File.OpenRead(FilePath);
                MemStr = new MemoryStream();
                // The whole file is copied (a single Read may return fewer bytes), then the stream
                // is rewound to zero.
                MemStr.SetLength(FileStr.Length);
                FileStr.CopyTo(MemStr);
                MemStr.Position = 0;
            }
            catch (ArgumentException)
            {
                _LastError = FileIoErrorEnum.PathInvalidString;
            }
            catch (PathTooLongException)
            {
                _LastError = FileIoErrorEnum.PathTooLong;
            }
            catch (DirectoryNotFoundException)
            {
                _LastError = FileIoErrorEnum.DirectoryInvalid;
            }
            catch (UnauthorizedAccessException)
            {
                _LastError = FileIoErrorEnum.NotAuthorized;
            }
            catch (FileNotFoundException)
            {
                _LastError = FileIoErrorEnum.FileNotFound;
            }
            catch (NotSupportedException)
            {
                _LastError = FileIoErrorEnum.PathInvalidString;
            }
            catch (IOException Ex)
            {
                // Only this branch logs the exception message, in addition to the error code
                // logged in finally.
                _LastError = FileIoErrorEnum.FileOpenInAnotherProcess;
                Log.Logger.LogEvent(LogEventType.Error, 0, "FileIo>Load. Error opening file: " + Ex.Message);
            }
            finally
            {
                if (FileStr != null)
                    FileStr.Close();
                // On any failure the stream is dropped, so callers get either the whole file or
                // null.
                if (_LastError != FileIoErrorEnum.NoError)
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
        /// the resulting error; NoError means no error.
        /// </summary>
        internal FileIoErrorEnum Save(Stream Str, String FilePath)
        {
            _LastError = FileIoErrorEnum.NoError;
            FileStream FileStr = null;
            try
            {
                // FileMode.Create truncates an existing file before the copy writes to it.
                FileStr = new FileStream(FilePath, FileMode.Create, FileAccess.Write);
                // Copying starts from the source stream's current position, so callers must rewind
                // it first.
                Str.CopyTo(FileStr);
            }
            catch (ArgumentException)
            {
                _LastError = FileIoErrorEnum.PathInvalidString;
            }
            catch (PathTooLongException)
            {
                _LastError = FileIoErrorEnum.PathTooLong;
            }
            catch (DirectoryNotFoundException)
            {
                _LastError = FileIoErrorEnum.DirectoryInvalid;
            }
            catch (UnauthorizedAccessException)
            {
                _LastError = FileIoErrorEnum.NotAuthorized;
            }
            catch (FileNotFoundException)
            {
                _LastError = FileIoErrorEnum.FileNotFound;
            }
            catch (NotSupportedException)
            {
                _LastError = FileIoErrorEnum.PathInvalidString;
            }
            catch (IOException Ex)
            {
                _LastError = FileIoErrorEnum.FileOpenInAnotherProcess;
                Log.Logger.LogEvent(LogEventType.Error, 0, "FileIo>Save. Error opening file: " + Ex.Message);
            }
            finally
            {
                // Runs on success and on error, so the file handle is released either way; closing
                // also flushes the written bytes.
                if (FileStr != null)
                    FileStr.Close();
                if (_LastError != FileIoErrorEnum.NoError)
                    Log.Logger.LogEvent(LogEventType.Error, 0, "FileIo>Save. Error saving to file: " + _LastError);
            }

            return _LastError;
        }

        /// <summary>
        /// Read after a call to learn its outcome; Exists, New and Create do not change it.
        /// </summary>
        public FileIoErrorEnum LastError => _LastError;

        public MemoryStream OpenSync()
        {
            return Load();
        }

        /// <summary>
        /// Replaces the stored path, so later SaveSync(stream), Exists() and Delete() act on this
        /// file too.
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

        /// <summary>
        /// Uses the given path only; the stored path stays as it was.
        /// </summary>
        public FileIoErrorEnum SaveSync(String FilePath, Stream DataToSave)
        {
            return Save(DataToSave, FilePath);
        }

        /// <summary>
        /// Returns an unbound instance, like Create().
        /// </summary>
        public IFileIO New()
        {
            return new FileIO();
        }

        /// <summary>
        /// File.Exists returns false rather than throwing for a null or invalid path, and LastError
        /// is left untouched.
        /// </summary>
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
        /// still NoError.
        /// </summary>
        public void Delete()
        {
            _LastError = FileIoErrorEnum.NoError;
            try
            {
                File.Delete(_FilePath);
            }
            catch (ArgumentException)
            {
                _LastError = FileIoErrorEnum.PathInvalidString;
            }
            catch (PathTooLongException)
            {
                _LastError = FileIoErrorEnum.PathTooLong;
            }
            catch (DirectoryNotFoundException)
            {
                _LastError = FileIoErrorEnum.DirectoryInvalid;
            }
            catch (UnauthorizedAccessException)
            {
                _LastError = FileIoErrorEnum.NotAuthorized;
            }
            catch (NotSupportedException)
            {
                _LastError = FileIoErrorEnum.PathInvalidString;
            }
            catch (IOException ex)
            {
                // File.Delete raises IOException when the file is in use.
                _LastError = FileIoErrorEnum.FileOpenInAnotherProcess;
                Log.Logger.LogEvent(LogEventType.Error, 0, "FileIo>Delete Error opening file: " + ex.Message);
            }


            // Logs the stored path alongside the error code.
            if (_LastError != FileIoErrorEnum.NoError)
                Log.Logger.LogEvent(LogEventType.Error, 0, "FileIo>Delete. Error deleting file: " + _LastError+" FilePath: "+FilePath);
        }

        /// <summary>
        /// Same error mapping as Delete(), but on the given path, which does not replace the stored
        /// one.
        /// </summary>
        public void Delete(string FilePath)
        {
            _LastError = FileIoErrorEnum.NoError;
            try
            {
                File.Delete(FilePath);
            }
            catch (ArgumentException)
            {
                _LastError = FileIoErrorEnum.PathInvalidString;
            }
            catch (PathTooLongException)
            {
                _LastError = FileIoErrorEnum.PathTooLong;
            }
            catch (DirectoryNotFoundException)
            {
                _LastError = FileIoErrorEnum.DirectoryInvalid;
            }
            catch (UnauthorizedAccessException)
            {
                _LastError = FileIoErrorEnum.NotAuthorized;
            }
            catch (NotSupportedException)
            {
                _LastError = FileIoErrorEnum.PathInvalidString;
            }
            catch (IOException ex)
            {
                _LastError = FileIoErrorEnum.FileOpenInAnotherProcess;
                Log.Logger.LogEvent(LogEventType.Error, 0, "FileIo>Delete-FilePath. Error opening file: " + ex.Message);
            }


            if (_LastError != FileIoErrorEnum.NoError)
                Log.Logger.LogEvent(LogEventType.Error, 0, "FileIo>Delete-FilePath. Error deleting file: " + _LastError+" FilePath: "+FilePath);
        }

        public IFileIO Create()
        {
            return new FileIO();
        }

        /// <summary>
        /// Returns a new instance bound to FilePath; this instance's state is untouched.
        /// </summary>
        public IFileIO Create(string FilePath)
        {
            return new FileIO(FilePath);
        }
    }
}
