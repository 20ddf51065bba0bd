/*
 * Carries the result of one internal component update: which component it is, whether an update
 * was found and completed, and the local and catalog versions, whose setters turn null into an
 * empty string. IsICUpdateAvailable fills it, and InstallAsync sets IsUpdateCompleted before
 * passing it to the completed callback.
 */
namespace Torritix.CommandUpdate.Download
{
    public class InternalUpdateResults
    {
        private string _localVersion = string.Empty;
        private string _updateVersion = string.Empty;

        private InternalUpdateTypes _internalUpdateType;
        /// <summary>
        /// IsICUpdateAvailable sets this true when the catalog version is equal or newer, or older
        /// with downgrades allowed.
        /// </summary>
        private bool _isUpdateAvailable;
        private bool _isUpdateCompleted;

        public InternalUpdateTypes InternalUpdateType
        {
            get {
                return _internalUpdateType; 
            }
            set {
                _internalUpdateType = value; 
            }
        }
        public bool IsUpdateAvailable
        {
            get {
                return _isUpdateAvailable; 
            }
            set {
                _isUpdateAvailable = value; 
            }
        }
        public bool IsUpdateCompleted
        {
            get {
                return _isUpdateCompleted; 
            }
            set {
                _isUpdateCompleted = value; 
            }
        }
        public string LocalVersion
        {
            get { 
                return _localVersion; 
            }
            set {
                _localVersion = (value != null) ? value : string.Empty; 
            }
        }
        public string UpdateVersion
        {
            get {
                return _updateVersion; 
            }
            set {
                _updateVersion = (value != null) ? value : string.Empty; 
            }
        }
    } 
}
