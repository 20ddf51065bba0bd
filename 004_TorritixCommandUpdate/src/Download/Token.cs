using System;
using System.Threading;
using System.Xml.Serialization;
using Torritix.CommandUpdate.Utilities;

namespace Torritix.CommandUpdate.Download
{
    /// <summary>
    /// Token to be pushed to downlaod engine
    /// </summary>
    public class Token
    {
        #region Private Variables

        /// <summary>
        /// This is updated with Interlocked operations because download workers can report progress
        /// concurrently.
        /// </summary>
        private long _bytesDownloaded;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public Token()
        {
            Message = string.Empty;
            Result = Result.Queued;
            DestinationPath = string.Empty;
            SourcePath = string.Empty;
            BytesSize = 0;
            TokenId = GetUniqueId();
            FailureCode = Download.FailureCode.NoError;
            MD5Hash = string.Empty;
            // A token captures the shared singleton instance, not a copy. Later changes to
            // ProtocolPolicy.Setting's order are seen by tokens already created.
            ProtocolPolicy = Download.ProtocolPolicy.Setting;
            Security = new UnSecure();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Message property. Gets or sets message for token
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Result property. Gets or sets result for token
        /// </summary>
        public Result Result { get; set; }

        /// <summary>
        /// FailureCode property. Gets or sets failure code for token
        /// </summary>
        public Int32 FailureCode { get; set; }

        /// <summary>
        /// SourcePath property. Gets or sets source path of file
        /// </summary>
        public string SourcePath { get; set; }

        /// <summary>
        /// DestinationPath property. Gets or sets destination path of file
        /// </summary>
        public string DestinationPath { get; set; }

        /// <summary>
        /// TokenId property. Gets or sets Guid identifier for token
        /// </summary>
        public string TokenId { get; set; }
           
        /// <summary>
        /// BytesSize property. Gets or sets bytes size to donwload for file
        /// </summary>
        public long BytesSize { get; set; }

        /// <summary>
        /// MD5Hash property. Gets or sets the MD5 hash for file to download
        /// </summary>
        public string MD5Hash { get; set; }

        /// <summary>
        /// ProtocolPolicy property. Gets or sets protocols to use
        /// </summary>
        public ProtocolPolicy ProtocolPolicy { get; set; }

        /// <summary>
        /// Security method to use to fetch file
        /// </summary>
        public ISecurity Security { get; set; }

        /// <summary>
        /// BytesDownlaoded property. Gets bytes completed for file
        /// </summary>
        public long BytesDownloaded
        {
            get { return Interlocked.Read(ref _bytesDownloaded); }
        }
        #endregion

        #region Internal Methods

        internal void AddBytesDownloaded(long bytes)
        {
            Interlocked.Add(ref _bytesDownloaded, bytes);
        }

        internal void ResetBytesDownloaded()
        {
            // This plain write is not atomic with respect to concurrent AddBytesDownloaded calls.
            _bytesDownloaded = 0;
        }
        #endregion

        #region Public Static Members

        /// <summary>
        /// Get's a unique token identifier
        /// </summary>
        /// <returns>String</returns>
        public static string GetUniqueId()
        {
            // Produces a 32-character hex GUID with the dashes removed.
            return Guid.NewGuid().ToString().Replace("-", string.Empty);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Whether file to download can be split up. This requires a file
        /// larger than 102400000 bytes
        /// </summary>
        /// <returns>Bool</returns>
        public bool IsSplitable()
        {
            if(this.ProtocolPolicy != null)
            {
                // Any HTTP entry in the policy disables splitting, whatever the file size.
                foreach(var protocol in this.ProtocolPolicy.Protocols)
                {
                    if (protocol == Protocol.HTTP)
                        return false;
                }

                // The size must be strictly greater than 102400000 bytes. A file of exactly that
                // size is not split.
                return (BytesSize > 102400000L) ? true : false;
            }
            // Without a policy, the file is never split.
            return false;
        }

        /// <summary>
        /// Used to reset messages prior for retries
        /// </summary>
        public void Reset()
        {
            Message = string.Empty;
            // FailureCode and Result return to their initial values. BytesDownloaded is not reset
            // here.
            Result = Result.Queued;
            FailureCode = Download.FailureCode.NoError;
        }
        #endregion
    }

    /// <summary>
    /// Token to be pushed to downlaod engine
    /// </summary>
    /// <typeparam name="T">Type of generic object</typeparam>
    public class Token<T> : Token
    {
        #region Public Properties

        /// <summary>
        /// Object property. Gets or sets a generic object
        /// </summary>
        public T Object { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// The base constructor runs first, so this token keeps the shared ProtocolPolicy.Setting
        /// and an UnSecure security object.
        /// </summary>
        public Token(T obj, string srcPath, string destPath, long size = 0, string md5 = "")
        {
            Object = obj;
            SourcePath = srcPath;
            DestinationPath = destPath;
            BytesSize = size;
            MD5Hash = md5;
        }
        /// <summary>
        /// The policy and security values passed in replace the defaults, and null values are
        /// stored as given.
        /// </summary>
        public Token(T obj, string srcPath, string destPath, ProtocolPolicy protocols, ISecurity security, long size = 0, string md5 = "")
        {
            Object = obj;
            SourcePath = srcPath;
            DestinationPath = destPath;
            ProtocolPolicy = protocols;
            Security = security;
            BytesSize = size;
            MD5Hash = md5;
        }

        #endregion
    }
}
