using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Logging = Torritix.CommandUpdate.Logging;

namespace Torritix.CommandUpdate.Download
{
    /// <summary>
    /// Manager class containing all aspects of a stylized download utility
    /// </summary>
    public class DownloadManager
    {
        /// <summary>
        /// Only tokens given to SetupDownloads are counted toward the byte totals, and the list is
        /// replaced as a whole on each setup.
        /// </summary>
        protected List<Token> _tokens = new List<Token>();
        private Logging.Logger _logger = new Logging.Logger();
        /// <summary>
        /// Holds only failed tokens; a token that fails again replaces its earlier entry.
        /// </summary>
        protected Dictionary<Token, DownloadStatus> _erroredTokens = new Dictionary<Token, DownloadStatus>();
        /// <summary>
        /// _sync guards the counters and error map, and _callbackSync makes sure only one event
        /// handler runs at a time, so a slow subscriber never holds up the counters.
        /// </summary>
        protected object _sync = new object();
        protected object _callbackSync = new object();
        protected int _totalDownloads = 0;
        protected int _completedDownloads = 0;
        protected bool _errorOccured = false;
        protected bool _isDownloading = false;
        protected Dictionary<Token, DownloadTask> _downloads = new Dictionary<Token, DownloadTask>();
        protected CancellationTokenSource _ctsDownload = null;

        #region Callback Events
        public event DownloadTaskCompleteDelegate DownloadTaskComplete;
        public event DownloadEndedDelegate DownloadEnded;
        public event DownloadProgressDelegate DownloadProgress;
        #endregion

        #region Execution Control
        /// <summary>
        /// Start the download process
        /// </summary>
        /// <remarks>
        /// Calling this function initiates multiple threads for controlling the download process
        /// Using the callback events, the calling process can monitor the progress of the download.
        ///     DownloadTaskComplete = When each download task is compled successfully or errored out
        ///     DownloadEnded = When all tasks given to the manager have been completed
        ///     DownloadProgress = At intervals report total data downloaded and total to download plus any errors encountered
        /// </remarks>
        public virtual void StartDownload()
        {
            Logging.LogEntry entry = new Logging.LogEntry() { Level = Logging.LogLevel.Debug, Message = "Enter Function" };
            _logger.WriteToLog(entry);
            _errorOccured = false;
            _isDownloading = true;
            // Both workers start at once; the progress loop checks _isDownloading, so that flag
            // must be set true before this line or the loop would exit right away.
            Task.Factory.StartNew(new Action(MainExecutionThread));
            Task.Factory.StartNew(new Action(DownloadProgressThread));
            entry = new Logging.LogEntry() { Level = Logging.LogLevel.Debug, Message = "Exit Function" };
            _logger.WriteToLog(entry);
        }

        protected virtual void MainExecutionThread()
        {
            Logging.LogEntry entry = new Logging.LogEntry() { Level = Logging.LogLevel.Debug, Message = "Start Main Execution Worker Thread" };
            _logger.WriteToLog(entry);
            // A new source is made for each run, so cancelling one run does not stop a later
            // retry.
            _ctsDownload = new CancellationTokenSource();
            ParallelOptions parallelOptions = new ParallelOptions();
            parallelOptions.CancellationToken = _ctsDownload.Token;
            parallelOptions.MaxDegreeOfParallelism = Defaults.DEFAULT_MAX_CONNECTIONS;

            try
            {
                // This query is deferred: Count() and ForEach each go over _downloads again, so
                // only tokens still Queued at the time of each pass are picked up.
                var queuedDownloads =
                    from pair in _downloads
                    where pair.Key.Result == Result.Queued
                    select pair;

                entry = new Logging.LogEntry() { Level = Logging.LogLevel.Debug, Message = "Queued Downloads" };
                entry.Data.Add("Count", queuedDownloads.Count().ToString());
                entry.Data.Add("MaxThreads", parallelOptions.MaxDegreeOfParallelism.ToString());
                _logger.WriteToLog(entry);

                // Each token that is Queued goes to its own DownloadTask, with no more than
                // MaxDegreeOfParallelism running at the same time; setting a cancellation stops
                // new items from starting.
                Parallel.ForEach(queuedDownloads, parallelOptions, DownloadTokenThread);
            }
            catch (OperationCanceledException e)
            {
                // Cancelled downloads did not all finish, so the run does not end as a success.
                _logger.WriteToLog(e);
                _errorOccured = true;
            }
            catch (Exception e)
            {
                _logger.WriteToLog(e);
                _errorOccured = true;
            }

            //Once finished or exited early, notify current progress
            DownloadProgress downloadProgress = new DownloadProgress(CurrentDownloads, TotalDownloads, CurrentDownloadBytes, TotalDownloadBytes, new Dictionary<Token, DownloadStatus>(Errors));
            // Cleared before the final events go out, so the progress loop ends and does not
            // report after DownloadEnded.
            _isDownloading = false;
            lock (_callbackSync)
            {
                // A final progress report is always sent, so handlers see the counts at the end
                // even if the loop was still sleeping.
                OnDownloadProgress(downloadProgress);

                //Send notification of the entire download finishing here
                OnAllTasksCompleted(new DownloadStatus((_errorOccured) ? DownloadStatusValue.ERROR : DownloadStatusValue.SUCCESS, "", 0));
            }
            entry = new Logging.LogEntry() { Level = Logging.LogLevel.Debug, Message = "End Main Execution Worker Thread" };
            _logger.WriteToLog(entry);
        }

        /// <summary>
        /// Runs on a worker from the pool; Download blocks until the token has a result set, and
        /// only then is the outcome recorded under _sync.
        /// </summary>
        protected virtual void DownloadTokenThread(KeyValuePair<Token, DownloadTask> download)
        {
            Token token = download.Key;
            DownloadTask downloadTask = download.Value;

            Logging.LogEntry entry = new Logging.LogEntry() { Level = Logging.LogLevel.Debug, Message = "Start Download Task Worker Thread" };
            entry.Data.Add("Token", token.TokenId);
            entry.Data.Add("Source", token.SourcePath);
            entry.Data.Add("Destination", token.DestinationPath);
            entry.Data.Add("ThreadID", Thread.CurrentThread.ManagedThreadId.ToString());
            _logger.WriteToLog(entry);

            downloadTask.Download(token);

            entry = new Logging.LogEntry() { Level = Logging.LogLevel.Debug, Message = "Post Download Execution Processing" };
            entry.Data.Add("Token", token.TokenId);
            entry.Data.Add("Source", token.SourcePath);
            entry.Data.Add("Destination", token.DestinationPath);
            entry.Data.Add("Result", token.Result.ToString());
            entry.Data.Add("Message", token.Message);
            entry.Data.Add("ThreadID", Thread.CurrentThread.ManagedThreadId.ToString());
            _logger.WriteToLog(entry);

            DownloadStatus status = null;
            lock (_sync)
            {
                try
                {
                    if (token.Result != Result.Success)
                    {
                        entry = new Logging.LogEntry() { Level = Logging.LogLevel.Debug, Message = "Processing Error" };
                        entry.Data.Add("Token", token.TokenId);
                        entry.Data.Add("Result", token.Result.ToString());
                        entry.Data.Add("CurrentDownloads", CurrentDownloads.ToString());
                        entry.Data.Add("ThreadID", Thread.CurrentThread.ManagedThreadId.ToString());
                        _logger.WriteToLog(entry);

                        status = new DownloadStatus(DownloadStatusValue.ERROR, token.Message, token.FailureCode);
                        DownloadHasErrors = true;
                        // A token that failed earlier and was not cleared gets the new status.
                        _erroredTokens[token] = status;

                        //Print out the list of errors the user can retry
                        int count = 1;
                        entry = new Logging.LogEntry() { Level = Logging.LogLevel.Debug, Message = "Current Error List" };
                        foreach (KeyValuePair<Token, DownloadStatus> item in _erroredTokens)
                        {
                            entry.Data.Add(string.Format("Error{0}", count++), string.Format("File {0}: Code {1}, {2}", item.Key.SourcePath, item.Value.Code, item.Value.Message));
                        }

                        _logger.WriteToLog(entry);
                    }
                    else
                    {
                        status = new DownloadStatus(DownloadStatusValue.SUCCESS, token.Message, token.FailureCode);
                    }
                }
                catch (Exception e)
                {
                    _logger.WriteToLog(e);
                    // A token that is still Queued here never got a result, so it is marked as an
                    // error and given UnknownError unless a code is already set.
                    if (token.Result == Result.Queued)
                        token.Result = Result.Error;
                    if (token.FailureCode == FailureCode.NoError)
                        token.FailureCode = FailureCode.UnknownError;
                    if (string.IsNullOrEmpty(token.Message))
                        token.Message = e.Message;
                    
                    entry = new Logging.LogEntry() { Level = Logging.LogLevel.Debug, Message = "Processing Exception" };
                    entry.Data.Add("Token", token.TokenId);
                    entry.Data.Add("Result", token.Result.ToString());
                    entry.Data.Add("CurrentDownloads", CurrentDownloads.ToString());
                    entry.Data.Add("ThreadID", Thread.CurrentThread.ManagedThreadId.ToString());
                    _logger.WriteToLog(entry);

                    status = new DownloadStatus(DownloadStatusValue.ERROR, token.Message, token.FailureCode);
                    DownloadHasErrors = true;
                    _erroredTokens[token] = status;

                    //Print out the list of errors the user can retry
                    int count = 1;
                    entry = new Logging.LogEntry() { Level = Logging.LogLevel.Debug, Message = "Current Error List" };
                    foreach (KeyValuePair<Token, DownloadStatus> item in _erroredTokens)
                    {
                        entry.Data.Add(string.Format("Error{0}", count++), string.Format("File {0}: Code {1}, {2}", item.Key.SourcePath, item.Value.Code, item.Value.Message));
                    }

                    _logger.WriteToLog(entry);
                }
                // Counts every processed token, whether it failed or not, so CurrentDownloads can
                // reach TotalDownloads even when errors happened.
                ++CurrentDownloads;
            }

            //Invoke the call back outside of the lock so if you are going to redo it and/or cancel it or something your not blocking the rest of the threads
            lock (_callbackSync)
            {
                //Notify we completed the task
                OnTaskCompleted(token, status);
            }

            entry = new Logging.LogEntry() { Level = Logging.LogLevel.Debug, Message = "End Download Task Worker Thread" };
            entry.Data.Add("Token", token.TokenId);
            entry.Data.Add("ThreadID", Thread.CurrentThread.ManagedThreadId.ToString());
            _logger.WriteToLog(entry);
        }

        protected virtual void DownloadProgressThread()
        {
            // A polling interval in milliseconds that adapts to activity: it grows by 1.5x while
            // no bytes move (512, 768, 1152, and so on up to 15360) and halves back toward 512
            // when bytes arrive.
            int pollIntervalMs = 512;

            long lastDownloadBytes = 0;
            DownloadProgress currentStatus;
            while (IsDownloading)
            {
                // The state is checked again after sleeping because the main thread may have ended
                // the run during the sleep.
                Thread.Sleep(pollIntervalMs);
                if (IsDownloading)
                {
                    currentStatus = null;
                    lock (_sync)
                    {
                        currentStatus = new DownloadProgress(CurrentDownloads, TotalDownloads, CurrentDownloadBytes, TotalDownloadBytes, new Dictionary<Token,DownloadStatus>(Errors));
                    }
                    lock (_callbackSync)
                    {
                        // Checked again under the lock: once the main thread has sent the final
                        // events, no progress follows DownloadEnded.
                        if (IsDownloading)
                        {
                            OnDownloadProgress(currentStatus);
                        }
                    }

                    long currentDownloadBytes = CurrentDownloadBytes;
                    if (currentDownloadBytes == lastDownloadBytes)
                    {
                        pollIntervalMs = Math.Min(15360, pollIntervalMs * 3 / 2); //Upper-bound
                    }
                    else
                    {
                        pollIntervalMs = Math.Max(512, pollIntervalMs / 2); //Lower-bound
                        lastDownloadBytes = currentDownloadBytes;
                    }
                }
            }    
        }

        /// <summary>
        /// Cancel the currently executing download operation (if any)
        /// </summary>
        public virtual void CancelDownload()
        {
            if (_ctsDownload != null)
                _ctsDownload.Cancel();
            
            // Cancels every task, including ones already done, since the token source stops only
            // items that have not yet started.
            Parallel.ForEach(_downloads.Values, (downloader) =>
            {
                downloader.Cancel();
            });
        }

        /// <summary>
        /// Retry a download that failed
        /// </summary>
        public virtual void RetryErroredDownloads()
        {
            // Each failed token goes back to its queued state, and the completed count is lowered
            // so that counts match once it runs again.
            foreach (Token token in _erroredTokens.Keys)
            {
                token.Reset();
                --CurrentDownloads;
            }
            // Clearing the errors must happen before the restart, so only the tokens that fail
            // again are listed afterwards.
            IgnoreAllErrors();
            StartDownload();
        }

        /// <summary>
        /// Remove all bad status codes
        /// </summary>
        public virtual void IgnoreAllErrors()
        {
            _erroredTokens.Clear();
            _errorOccured = false;
        }
        #endregion

        #region Download Control
        /// <summary>
        /// Given a token, supply it to the DownloadManger
        /// </summary>
        /// <param name="token">The token describing the download</param>
        public virtual void SetupDownload(Token token)
        {
            SetupDownloads(new List<Token>() { token });
        }

        /// <summary>
        /// Given a list of tokens, supply them to the DownloadManger
        /// </summary>
        /// <param name="tokens">A list of tokens describing the downloads</param>
        public virtual void SetupDownloads(List<Token> tokens)
        {
            // The caller's list is copied so later changes to it do not change the byte totals; it
            // is used again below, so the dictionary is built from the original.
            _tokens = new List<Token>(tokens);
            _downloads.Clear();
            tokens.ForEach((token) =>
            {
                // Dictionary.Add throws on a duplicate token, so each token may appear only once
                // in the list.
                _downloads.Add(token, new DownloadTask());
            });
            _totalDownloads = _downloads.Count;
        }

        /// <summary>
        /// Return a list containing all the downloads given to the download manager
        /// </summary>
        /// <returns>A list of all tokens</returns>
        public virtual List<Token> GetDownloads()
        {
            List<Token> tokens;
            lock (_sync)
            {
                tokens = new List<Token>(_tokens);
            }
            return tokens;
        }

        /// <summary>
        /// The total number of downloads to process
        /// </summary>
        public virtual int TotalDownloads
        {
            get
            {
                int count;
                lock(_sync)
                {
                    count = _totalDownloads;
                }
                return count;
            }
        }

        /// <summary>
        /// The number of downloads processed, whether successful or not
        /// </summary>
        public virtual int CurrentDownloads
        {
            get
            {
                int count;
                lock (_sync)
                {
                    count = _completedDownloads;
                }
                return count;
            }

            set
            {
                lock (_sync)
                {
                    _completedDownloads = value;
                }
            }
        }

        /// <summary>
        /// The amount of bytes there are to download
        /// </summary>
        public virtual long TotalDownloadBytes
        {
            get
            {
                long totalDownloadBytes;
                lock (_sync)
                {
                    totalDownloadBytes = 0;
                    // Summed again on every call, so the total follows any change in a token's
                    // BytesSize.
                    totalDownloadBytes = _tokens.Sum((token) => token.BytesSize);
                }
                return totalDownloadBytes;
            }
        }

        /// <summary>
        /// The amount of bytes currently processed, whether successful or not
        /// </summary>
        public virtual long CurrentDownloadBytes
        {
            get
            {
                long currentDownloadBytes;
                lock (_sync)
                {
                    currentDownloadBytes = 0;
                    currentDownloadBytes = _tokens.Sum((token) => token.BytesDownloaded);
                }
                return currentDownloadBytes;
            }
        }

        /// <summary>
        /// True if any download task has an error associated with it
        /// </summary>
        public virtual bool DownloadHasErrors
        {
            get
            {
                return _errorOccured;
            }
            protected set
            {
                _errorOccured = value;
            }
        }

        /// <summary>
        /// True if any download task is still processing
        /// </summary>
        public virtual bool IsDownloading
        {
            get
            {
                return _isDownloading;
            }
            protected set
            {
                _isDownloading = value;
            }
        }

        /// <summary>
        /// Dictionary of all current errors by token
        /// </summary>
        public virtual Dictionary<Token, DownloadStatus> Errors
        {
            get
            {
                Dictionary<Token, DownloadStatus> errors;
                lock (_sync)
                {
                    errors = new Dictionary<Token, DownloadStatus>(_erroredTokens);
                }
                return errors;
            }
        }

        /// <summary>
        /// "Ignore" the given error so it is "re-downloadabble"
        /// </summary>
        /// <param name="token">The token that failed</param>
        public virtual void Ignore(Token token)
        {
            lock (_sync)
            {
                // Removing an error does not lower CurrentDownloads, so the token still counts as
                // processed until RetryErroredDownloads is called.
                if (_erroredTokens.ContainsKey(token))
                    _erroredTokens.Remove(token);

                // The error flag is cleared only once no errors are left, so DownloadEnded reports
                // SUCCESS only when every failure was ignored.
                if (_erroredTokens.Count == 0) //Update error status if needed
                    _errorOccured = false;
            }
        }

        /// <summary>
        /// When a task is processed, regardless of sucess or error, this event is fired calling the subscribers
        /// </summary>
        /// <param name="token">The token representing the download</param>
        /// <param name="status">Success or error status</param>
        protected virtual void OnTaskCompleted(Token token, DownloadStatus status)
        {
            if (DownloadTaskComplete != null)
                DownloadTaskComplete(token, status);
        }

        /// <summary>
        /// When all tasks are processed, this event is fired calling the subscribers
        /// </summary>
        /// <param name="status">Success if all downloads were successful, Error if min. one failed</param>
        protected virtual void OnAllTasksCompleted(DownloadStatus status)
        {
            if (DownloadEnded != null)
                DownloadEnded(status);
        }

        /// <summary>
        /// At intervals, this event is fired excusively for the purpose of reporting back the progress of the download manager
        /// </summary>
        /// <param name="progress">Current progress of the download manager</param>
        protected virtual void OnDownloadProgress(DownloadProgress progress)
        {
            if (DownloadProgress != null)
                DownloadProgress(progress);
        }
        #endregion
    }
}
