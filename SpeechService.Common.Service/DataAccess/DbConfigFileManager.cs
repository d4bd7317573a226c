using System;
using System.IO;
using System.Threading;

namespace SpeechService.Common.Service.DataAccess
{
    public class DbConfigFileManager
    {
        #region Singleton

        static DbConfigFileManager _DbConfigFileManager = new DbConfigFileManager();
        /// <summary>
        /// The one instance is made when the type is first used, so all threads share it and its
        /// file lock.
        /// </summary>
        public static DbConfigFileManager I
        {
            get
            {
                if (_DbConfigFileManager == null)
                {
                    _DbConfigFileManager = new DbConfigFileManager();
                }

                return _DbConfigFileManager;
            }
        }

        #endregion


        #region Public members

        public string DbConfigFilePath { get; private set; }

        #endregion


        #region Private members
        private ReaderWriterLockSlim fileLock = new ReaderWriterLockSlim();
        #endregion


        public DbConfigFileManager()
        {
            // The path is fixed once here and never changes afterwards.
            DbConfigFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Zentevik Speech", "Enterprise", "SpeechLive Service", "SpeechLiveServiceConfig.enc");
        }

        public void WriteEncryptedConnectionString(string encryptedConnectionString)
        {
            fileLock.EnterWriteLock();
            try
            {
                var fileInfo = new FileInfo(DbConfigFilePath);

                // Creating the folder first lets the first write succeed on a machine where the
                // folder does not exist yet; Create does nothing if it already exists.
                fileInfo.Directory.Create();

                // Replaces any earlier content of the file entirely.
                File.WriteAllText(DbConfigFilePath, encryptedConnectionString);
            }
            finally
            {
                fileLock.ExitWriteLock();
            }
        }

        public string ReadEncryptedConnectionString()
        {
            fileLock.EnterReadLock();
            try
            {   
                // Throws if nothing has been written yet; the finally block still releases the
                // read lock.
                return File.ReadAllText(DbConfigFilePath);
            }
            finally
            {
                fileLock.ExitReadLock();
            }
        }
    }
}
