using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.Logging;

namespace Torritix.CommandUpdate.Download
{
    /// <summary>
    /// Holds the ordered list of download protocols to try, plus how many retries to make and how
    /// long to wait between them. The delay is kept in milliseconds internally and exposed in
    /// seconds.
    /// </summary>
    public class ProtocolPolicy
    {
        #region Private Variables

        private static ProtocolPolicy __setting;

        private List<Protocol> _listProtocols;
        private int _retryCount;
        private int _delay;

        #endregion

        #region Public Static Variables
    
        /// <summary>
        /// Singleton protocol policy
        /// </summary>
        public static ProtocolPolicy Setting
        {
            get
            {
                // The singleton is created lazily on first read, so it starts with every protocol
                // until Setup or the setter replaces it. The check is not locked, so two threads
                // reading first could each build an instance.
                if (__setting == null)
                {
                    __setting = new ProtocolPolicy();
                }
                return __setting;
            }
            set
            {
                __setting = value;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor with all download protocols in declared order
        /// </summary>
        public ProtocolPolicy()
        {
            _listProtocols = new List<Protocol>();
            // Every value of the Protocol enum is added in the order Enum.GetValues returns it,
            // which is ascending by underlying value.
            foreach (int protocol in Enum.GetValues(typeof(Protocol)))
                _listProtocols.Add((Protocol)protocol);

            _retryCount = Defaults.DEFAULT_RETRY_COUNT;
            // The default delay is stored in milliseconds. For example, a default of 5 seconds is
            // stored as 5000.
            _delay = Defaults.DEFAULT_RETRY_DELAY_SEC * 1000;
        }

        /// <summary>
        /// Constructor with a singel protocol to download with 
        /// </summary>
        /// <param name="protocol">
        /// Single protocol to use
        /// </param>
        /// <param name="iRetrycount">
        /// Retry count after failure for current download protocol.
        /// </param>
        public ProtocolPolicy(Protocol protocol, int iRetrycount)
        {
            _listProtocols = new List<Protocol>();
            _listProtocols.Add(protocol);
            // This constructor takes the retry count as given, including zero or negative values,
            // unlike the array constructor below.
            _retryCount = iRetrycount;
            _delay = Defaults.DEFAULT_RETRY_DELAY_SEC * 1000;
        }

        /// <summary>
        /// Constructor with ordered download protocols
        /// </summary>
        /// <param name="arrProtocols">
        /// Array of downlaod protocol
        /// </param>
        /// <param name="iRetrycount">
        /// Retry count after failure for current download protocol.
        /// </param>
        public ProtocolPolicy(Protocol[] arrProtocols, int iRetrycount)
        {
            _listProtocols = new List<Protocol>();
            if (arrProtocols != null)
            {
                foreach (Protocol protocol in arrProtocols)
                    _listProtocols.Add(protocol);
            }
            else
            {
                // A null array falls back to every protocol. An empty array is kept as an empty
                // order.
                foreach (int protocol in Enum.GetValues(typeof(Protocol)))
                    _listProtocols.Add((Protocol)protocol);
            }
            // A retry count of zero or less is replaced by the default, so this constructor always
            // stores a positive count.
            if (iRetrycount > 0)
                _retryCount = iRetrycount;
            else
                _retryCount = Defaults.DEFAULT_RETRY_COUNT;
            _delay = Defaults.DEFAULT_RETRY_DELAY_SEC * 1000;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Protocols Property. Get or sets protocol order
        /// </summary>
        public Protocol[] Protocols
        {
            get 
            { 
                // Returns a copy, so changing the array does not change the policy's order.
                Protocol[] protocols = new Protocol[_listProtocols.Count]; 
                _listProtocols.CopyTo(protocols); 
                return protocols; 
            }
            set
            {
                // A null assignment is ignored and the current order is kept. An empty array
                // clears the order.
                if (value != null)
                {
                    _listProtocols.Clear();
                    if (value.Length > 0)
                    {
                        foreach (Protocol p in value)
                            _listProtocols.Add(p);
                    }
                }
            }
        }

        /// <summary>
        /// RetryCount property. Get or sets retry count
        /// </summary>
        public int RetryCount
        {
            get { return _retryCount; }
            set { _retryCount = value; }
        }

        /// <summary>
        /// Delay property. Get or sets retry delay
        /// </summary>
        public int Delay
        {
            // The getter converts milliseconds back to seconds with integer division. For example,
            // 2500 ms reads as 2.
            get { return _delay / 1000; }
            // Large values overflow here. Any value above int.MaxValue / 1000 wraps around in an
            // unchecked context.
            set { _delay = value * 1000; }
        }

        /// <summary>
        /// Clones the protocol policy
        /// </summary>
        /// <returns>ProtocolPolicy</returns>
        public ProtocolPolicy Clone()
        {
            // The default constructor first fills every protocol, and the initializer then
            // replaces that list with a copy of this one. The clone and the original never share
            // the list.
            return new ProtocolPolicy
            {
                _listProtocols = new List<Protocol>(_listProtocols),
                _delay = this._delay,
                _retryCount = this._retryCount
            };
        }

        /// <summary>
        /// Adds protocol at end of protocol order
        /// </summary>
        /// <param name="protocol"></param>
        public void AddProtocol(Protocol protocol)
        {
            _listProtocols.Add(protocol);
        }

        /// <summary>
        /// Inserts a protocol at a certain index in protocol order
        /// </summary>
        /// <param name="index">
        /// Index to insert protocol
        /// </param>
        /// <param name="protocol">
        /// Download protocol to insert
        /// </param>
        public void InsertProtocol(Int32 index, Protocol protocol)
        {
            // An index equal to Count appends at the end. An index outside 0..Count is ignored
            // silently instead of throwing.
            if (index >= 0 && index <= _listProtocols.Count)
            {
                _listProtocols.Insert(index, protocol);
            }
        }

        /// <summary>
        /// Removes protocol at a certain index
        /// </summary>
        /// <param name="index">
        /// Index to remove
        /// </param>
        public void RemoveProtocol(Int32 index)
        {
            // An out-of-range index is ignored silently.
            if (index >= 0 && index < _listProtocols.Count)
            {
                _listProtocols.RemoveAt(index);
            }
        }

        /// <summary>
        /// Removes a download protocol
        /// </summary>
        /// <param name="protocol">
        /// Download protocol
        /// </param>
        public void RemoveProtocol(Protocol protocol)
        {
            // Only the first occurrence is removed, so duplicates added through AddProtocol or
            // InsertProtocol can remain.
            _listProtocols.Remove(protocol);
        }

        /// <summary>
        /// Clears protocol order
        /// </summary>
        public void ClearPolicy()
        {
            _listProtocols.Clear();
        }

        /// <summary>
        /// 1. Whether source is from Torritix pattern-based. Torritix source would use HTTP/FTP policy;
        /// 2. Custom source use all protocol policy;
        /// </summary>
        /// <param name="isSourceLocationTorritix"></param>
        public static void Setup(bool isSourceLocationTorritix)
        {
            Logging.Logger log = new Logging.Logger();
            if (isSourceLocationTorritix)
            {
                // For a Torritix source, only HTTP and FTP are used, in that order, with the
                // user's retry setting. A setting of zero or less becomes the default.
                Setting = new ProtocolPolicy(new Protocol[2] { Protocol.HTTP, Protocol.FTP }, UserSettings.Default.DownloadRetries);
            }
            else
            {
                Setting = new ProtocolPolicy();
            }
            LogEntry entry = new LogEntry { Level = LogLevel.Debug, Message = "Setup download protocols policy" };
            entry.Data.Add("Torritix", isSourceLocationTorritix.ToString());
            // The protocols are logged after Setting has been replaced, so the log records the
            // policy now in effect.
            entry.Data.Add("SMB", Setting.Protocols.Contains(Protocol.SMB).ToString());
            entry.Data.Add("FTP", Setting.Protocols.Contains(Protocol.FTP).ToString());
            entry.Data.Add("HTTP", Setting.Protocols.Contains(Protocol.HTTP).ToString());
            log.WriteToLog(entry);
        }
        #endregion
    }
}
