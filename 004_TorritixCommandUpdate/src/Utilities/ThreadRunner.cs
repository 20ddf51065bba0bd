using Torritix.CommandUpdate.Logging;
using System;
using System.Threading;

namespace Torritix.CommandUpdate.Utilities
{
    /// <summary>
    /// A class to help start the execution of a Function in a thread.
    /// </summary>
    /// <typeparam name="T">Result that the function will return after exection.</typeparam>
    public class ThreadRunner<T>
    {
        /// <summary>
        /// A Function delegate.
        /// </summary>
        /// <returns>Any return type</returns>
        public delegate T FunctionDelegate();

        /// <summary>
        /// A Callback delegate function, which gets the Function result as a param.
        /// </summary>
        /// <param name="result">Result that the function returns after execution.</param>
        /// <returns>Void</returns>
        public delegate void CallBackDelegate(T result);

        private FunctionDelegate _function;
        private CallBackDelegate _callback;
        /// <summary>
        /// One thread is created per runner, so Start may be called only once; a second call makes
        /// Thread.Start throw.
        /// </summary>
        private Thread _thread;
        private T _result;

        /// <summary>
        /// A constructor for the <see cref="ThreadRunner{T}"/> class.
        /// </summary>
        /// <param name="method">The function delegate to run on the thread.</param>
        /// <param name="apartmentState">The COM apartment state associated with the thread.</param>
        /// <param name="priority">The thread scheduling priority.</param>
        public ThreadRunner(FunctionDelegate method, ApartmentState apartmentState = ApartmentState.Unknown, ThreadPriority priority = ThreadPriority.Normal)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method", "ThreadRunner method cannot be null");
            }
            _function = method;
            _thread = new Thread(this.Run);
            // SetApartmentState must run before the thread starts; Unknown leaves the default
            // apartment.
            _thread.SetApartmentState(apartmentState);
            _thread.Priority = priority;
        }

        /// <summary>
        /// Starts the ThreadRunner and waits for it to complete.
        /// </summary>
        /// <param name="resultOnFail">Default return type if the Function fails to execute for any reason.</param>
        /// <returns>The actual result from the Function.</returns>
        public T Start(T resultOnFail)
        {
            // The fallback is stored before the thread starts, so it is returned unchanged when
            // the function throws.
            _result = resultOnFail;
            _callback = null;
            _thread.Start();
            // Blocks the caller until the function finishes, so this overload gives no
            // concurrency, only the apartment and priority settings.
            _thread.Join();
            return _result;
        }

        /// <summary>
        /// Starts the ThreadRunner and immediately returns without waiting for the result. The callback will trigger once the Function completes.
        /// </summary>
        /// <param name="callback">Callback delegate which will return the result of the Function execution.</param>
        /// <param name="resultOnFail">Default return type if the Function fails to execute for any reason.</param>
        public void Start(CallBackDelegate callback, T resultOnFail)
        {
            _result = resultOnFail;
            // The callback runs on the worker thread, not the caller's, so UI or shared state
            // touched in it needs marshalling.
            _callback = callback;
            _thread.Start();
        }

        /// <summary>
        /// Aborts a thread.
        /// </summary>
        public void Abort()
        {
            Logger logger = new Logger();
            LogEntry entry = new LogEntry()
            {
                Level = LogLevel.Debug,
                Message = "Aborting thread function..."
            };
            logger.WriteToLog(entry);
            
            // Thread.Abort raises ThreadAbortException inside Run; the finally block still runs,
            // so a set callback receives the fallback or a partial result.
            _thread.Abort();

            entry = new LogEntry()
            {
                Level = LogLevel.Debug,
                Message = "Abort completed"
            };
            logger.WriteToLog(entry);
        }

        private void Run()
        {
            Logger logger = new Logger();
            LogEntry entry = null;
            try
            {
                entry = new LogEntry()
                {            
                    Level = LogLevel.Debug,
                    Message = "Running thread function..."
                };
                logger.WriteToLog(entry);
                //Do task first 
                _result = _function.Invoke();

                entry = new LogEntry()
                {
                    Level = LogLevel.Debug,
                    Message = "Thread function completed"
                };
                logger.WriteToLog(entry);
            }
            catch (Exception e)
            {
                // Exceptions are logged and swallowed so the callback still fires and the fallback
                // result stands.
                logger.WriteToLog(e);
            }
            finally
            {
                // Runs in finally so the callback fires on success, failure and abort alike.
                if (_callback != null)
                {
                    entry = new LogEntry()
                    {
                        Level = LogLevel.Debug,
                        Message = "Invoking callback..."
                    };
                    logger.WriteToLog(entry);
                    _callback.Invoke(_result);

                    entry = new LogEntry()
                    {
                        Level = LogLevel.Debug,
                        Message = "Callback completed"
                    };
                    logger.WriteToLog(entry);
                }
            }
        }
    }
}
