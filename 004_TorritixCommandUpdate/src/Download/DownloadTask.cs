/*
 * Downloads one token's file and checks it, recording the outcome in the token instead of
 * throwing. Download checks the source's protocol against the token's policy, resolves the
 * destination, then loops over Transfer, retrying failures that IsRetryable allows, and finally
 * checks size, MD5 hash and security in that order. Transfer picks a file stream or a web request,
 * and CopyToFile streams chunks to disk while enforcing the size limit. Cancel, called from
 * another thread, shares the volatile _cancelled flag and _request with the running download.
 * Cancellation makes the in-flight read or request fail, which the catch filters turn into a
 * Cancelled result.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using Logging = Torritix.CommandUpdate.Logging;

namespace Torritix.CommandUpdate.Download
{
    /// <summary>
    /// Fetches the file of one token over HTTP, FTP or a file/share copy (SMB), as far as the
    /// token's protocol policy allows it; a failed transfer is tried again RetryCount times, Delay
    /// seconds apart. The fetched file must then have the token's size and MD5 hash (when given)
    /// and pass the token's security check. Download blocks and leaves the outcome in the token.
    /// </summary>
    public class DownloadTask
    {
        private Logging.Logger _logger = new Logging.Logger();
        /// <summary>
        /// Volatile because Cancel sets it from another thread while Download, CopyToFile and
        /// IsRetryable read it.
        /// </summary>
        private volatile bool _cancelled = false;
        /// <summary>
        /// Holds the in-flight web request only while Transfer runs, so Cancel can abort it; it
        /// stays null for SMB copies.
        /// </summary>
        private volatile WebRequest _request = null;

        public Token Download(Token token)
        {
            // Resetting the flag means a Cancel call only affects a download that is already
            // running.
            _cancelled = false;
            token.Result = Result.Started;
            token.Message = string.Empty;
            token.FailureCode = FailureCode.NoError;
            try
            {
                Protocol protocol = GetProtocol(token.SourcePath);
                // A token without its own policy falls back to ProtocolPolicy.Setting, which also
                // supplies RetryCount and Delay.
                ProtocolPolicy policy = token.ProtocolPolicy ?? ProtocolPolicy.Setting;
                if (!policy.Protocols.Contains(protocol))
                {
                    return SetFailure(token, Result.Error, FailureCode.UnknownProtocol, string.Format("Protocol {0} is not allowed for {1}", protocol, token.SourcePath));
                }

                // A destination that is an existing folder receives the file under its source name.
                if (Directory.Exists(token.DestinationPath))
                {
                    token.DestinationPath = Path.Combine(token.DestinationPath, GetFileName(token.SourcePath));
                }
                // GetFullPath ensures a relative destination still has a parent folder to create.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(token.DestinationPath)));

                // The loop ends only by break or by an exception escaping the filter. With
                // RetryCount 2, attempts 0, 1 and 2 run, so the file is tried three times in
                // total. The third failure goes to the outer catches.
                for (int attempt = 0; ; attempt++)
                {
                    try
                    {
                        // Each attempt rewrites the file from the start, so progress is reset to
                        // match.
                        token.ResetBytesDownloaded();
                        Transfer(token, protocol);
                        break;
                    }
                    catch (Exception ex) when (IsRetryable(ex) && attempt < policy.RetryCount)
                    {
                        Logging.LogEntry entry = new Logging.LogEntry() { Level = Logging.LogLevel.Debug, Message = "Download attempt failed" };
                        entry.Data.Add("Source", token.SourcePath);
                        entry.Data.Add("Attempt", (attempt + 1).ToString());
                        entry.Data.Add("Error", ex.Message);
                        _logger.WriteToLog(entry);
                        // Delay is in seconds; a negative value is clamped to no wait.
                        Thread.Sleep(Math.Max(0, policy.Delay) * 1000);
                    }
                }

                // A BytesSize of 0 or less means the size is unknown and is not checked.
                if (token.BytesSize > 0 && new FileInfo(token.DestinationPath).Length != token.BytesSize)
                {
                    return SetFailure(token, Result.Failure, FailureCode.DownloadFileSizeMismatch, string.Format("File size {0} does not match the expected size {1}", new FileInfo(token.DestinationPath).Length, token.BytesSize));
                }
                // The expected hash is trimmed and compared without case, against GetMD5Hash's
                // lowercase hex.
                if (!string.IsNullOrEmpty(token.MD5Hash) && !string.Equals(GetMD5Hash(token.DestinationPath), token.MD5Hash.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return SetFailure(token, Result.Failure, FailureCode.DownloadFileMD5Mismatch, "File MD5 hash does not match the expected hash");
                }
                if (token.Security != null && !token.Security.Verify(token.DestinationPath))
                {
                    return SetFailure(token, Result.Failure, FailureCode.DownloadFileSignatureInvalid, "File signature is invalid");
                }
                token.Result = Result.Success;
            }
            catch (Exception ex) when (_cancelled)
            {
                SetFailure(token, Result.Cancelled, FailureCode.UnknownError, "Download cancelled: " + ex.Message);
            }
            catch (MaxSizeExceededException ex)
            {
                SetFailure(token, Result.Error, FailureCode.MaxDownloadSizeExceeded, ex.Message);
            }
            catch (UnauthorizedAccessException ex)
            {
                SetFailure(token, Result.Error, FailureCode.LocalAccessDenied, ex.Message);
            }
            catch (Exception ex)
            {
                SetFailure(token, Result.Error, FailureCode.UnknownError, ex.Message);
            }
            return token;
        }

        /// <summary>
        /// Stops the running download; the token then ends as Cancelled.
        /// </summary>
        public void Cancel()
        {
            _cancelled = true;
            // Copied to a local so that Transfer clearing the field between the check and Abort
            // cannot cause a null call.
            WebRequest request = _request;
            if (request != null)
            {
                request.Abort();
            }
        }

        /// <summary>
        /// Size of the file at path in bytes, or 0 when it cannot be told or the policy does not
        /// allow the protocol.
        /// </summary>
        public long TryGetSize(string path, ProtocolPolicy policy)
        {
            try
            {
                Protocol protocol = GetProtocol(path);
                // Unlike Download, a null policy here allows every protocol.
                if (policy != null && !policy.Protocols.Contains(protocol))
                {
                    return 0L;
                }
                if (protocol == Protocol.SMB)
                {
                    return new FileInfo(GetLocalPath(path)).Length;
                }
                WebRequest request = CreateRequest(path, protocol);
                if (protocol == Protocol.HTTP)
                {
                    request.Method = WebRequestMethods.Http.Head;
                }
                else
                {
                    request.Method = WebRequestMethods.Ftp.GetFileSize;
                }
                using (WebResponse response = request.GetResponse())
                {
                    // ContentLength is -1 when the server gives no length, which Math.Max turns
                    // into 0.
                    return Math.Max(0L, response.ContentLength);
                }
            }
            catch (Exception ex)
            {
                Logging.LogEntry entry = new Logging.LogEntry() { Level = Logging.LogLevel.Debug, Message = "Unable to get file size" };
                entry.Data.Add("Path", path);
                entry.Data.Add("Error", ex.Message);
                _logger.WriteToLog(entry);
                return 0L;
            }
        }

        private void Transfer(Token token, Protocol protocol)
        {
            if (protocol == Protocol.SMB)
            {
                using (Stream source = new FileStream(GetLocalPath(token.SourcePath), FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // A share file over the limit fails before any byte is copied.
                    CheckSize(source.Length);
                    CopyToFile(token, source);
                }
                return;
            }

            WebRequest request = CreateRequest(token.SourcePath, protocol);
            if (protocol == Protocol.FTP)
            {
                request.Method = WebRequestMethods.Ftp.DownloadFile;
            }
            // Published only after the request is fully set up; the finally block clears it on
            // every path.
            _request = request;
            try
            {
                using (WebResponse response = request.GetResponse())
                using (Stream source = response.GetResponseStream())
                {
                    // A response without a length reports -1 and passes here; CopyToFile still
                    // enforces the limit as bytes arrive.
                    CheckSize(response.ContentLength);
                    source.ReadTimeout = Defaults.DownloadReadTimeout * 1000;
                    CopyToFile(token, source);
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse && ((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.NotFound)
            {
                // HTTP 404 and FTP 550 become FileNotFoundException, which IsRetryable refuses, so
                // a missing file is not retried.
                throw new FileNotFoundException(ex.Message, token.SourcePath, ex);
            }
            catch (WebException ex) when (ex.Response is FtpWebResponse && ((FtpWebResponse)ex.Response).StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable)
            {
                throw new FileNotFoundException(ex.Message, token.SourcePath, ex);
            }
            finally
            {
                _request = null;
            }
        }

        private void CopyToFile(Token token, Stream source)
        {
            // CHUNK_SIZE is in kilobytes; for example, 64 gives a 65536-byte buffer.
            byte[] buffer = new byte[Defaults.CHUNK_SIZE * 1024];
            // FileMode.Create truncates any partial file left by an earlier attempt.
            using (FileStream target = new FileStream(token.DestinationPath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                int read;
                while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // Checked after each read, so a cancel during a blocking read takes effect
                    // once it returns or is aborted.
                    if (_cancelled)
                    {
                        throw new OperationCanceledException();
                    }
                    target.Write(buffer, 0, read);
                    token.AddBytesDownloaded(read);
                    // Checking the written length catches sources whose reported size was missing
                    // or too small.
                    CheckSize(target.Length);
                }
            }
        }

        private WebRequest CreateRequest(string path, Protocol protocol)
        {
            WebRequest request = WebRequest.Create(path);
            // Timeouts are given in seconds and scaled to the milliseconds WebRequest expects; 60
            // becomes 60000.
            request.Proxy = Proxy.WebProxy;
            request.Timeout = Defaults.DownloadRequestTimeout * 1000;
            if (protocol == Protocol.HTTP)
            {
                ((HttpWebRequest)request).ReadWriteTimeout = Defaults.DownloadReadTimeout * 1000;
                if (path.ToLower().Contains("torritix.com"))
                {
                    new AkamaiHeaderInjector().AddPragmaHeaderToRequest((HttpWebRequest)request);
                }
            }
            else
            {
                ((FtpWebRequest)request).UseBinary = true;
                ((FtpWebRequest)request).ReadWriteTimeout = Defaults.DownloadReadTimeout * 1000;
            }
            return request;
        }

        private bool IsRetryable(Exception ex)
        {
            // Missing files or folders, denied access and oversize files fail the same way every
            // time. A cancelled download must stop, so none of these is retried.
            return !_cancelled && !(ex is FileNotFoundException || ex is DirectoryNotFoundException || ex is UnauthorizedAccessException || ex is MaxSizeExceededException);
        }

        private static void CheckSize(long size)
        {
            if (size > Defaults.MAX_DOWNLOAD_SIZE)
            {
                throw new MaxSizeExceededException(string.Format("File size {0} exceeds the largest download size {1}", size, Defaults.MAX_DOWNLOAD_SIZE));
            }
        }

        private Token SetFailure(Token token, Result result, int failureCode, string message)
        {
            // Returns the token so callers can fail and return in one statement.
            token.Result = result;
            token.FailureCode = failureCode;
            token.Message = message;
            Logging.LogEntry entry = new Logging.LogEntry() { Level = Logging.LogLevel.Debug, Message = "Download failed" };
            entry.Data.Add("Source", token.SourcePath);
            entry.Data.Add("Destination", token.DestinationPath);
            entry.Data.Add("Code", failureCode.ToString());
            entry.Data.Add("Error", message);
            _logger.WriteToLog(entry);
            return token;
        }

        /// <summary>
        /// http(s) is HTTP and ftp is FTP; anything else is a local, share or file:// path (SMB).
        /// </summary>
        private static Protocol GetProtocol(string path)
        {
            string lower = path.ToLower();
            if (lower.StartsWith("http://") || lower.StartsWith("https://"))
            {
                return Protocol.HTTP;
            }
            if (lower.StartsWith("ftp://"))
            {
                return Protocol.FTP;
            }
            return Protocol.SMB;
        }

        private static string GetLocalPath(string path)
        {
            return path.ToLower().StartsWith("file:") ? new Uri(path).LocalPath : path;
        }

        private static string GetFileName(string path)
        {
            if (GetProtocol(path) != Protocol.SMB)
            {
                return Uri.UnescapeDataString(new Uri(path).Segments.Last());
            }
            // Backslashes are mapped to the platform separator so Path.GetFileName splits
            // Windows-style paths anywhere.
            return Path.GetFileName(GetLocalPath(path).Replace('\\', Path.DirectorySeparatorChar));
        }

        private static string GetMD5Hash(string file)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream stream = File.OpenRead(file))
            {
                // Each byte becomes two lowercase hex digits, giving 32 characters for MD5's 16
                // bytes.
                return string.Concat(md5.ComputeHash(stream).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// A private type lets the catch filters tell the size limit apart, so IsRetryable skips it
        /// and Download maps it to MaxDownloadSizeExceeded.
        /// </summary>
        private class MaxSizeExceededException : Exception
        {
            public MaxSizeExceededException(string message) : base(message)
            {
            }
        }
    }
}
