/*
 * Holds a system ID whose setter turns null into an empty string, so SystemID never returns null.
 */
namespace Torritix.CommandUpdate.Inventory
{
    public class InvColSystem
    {
        private string _systemID = string.Empty;

        public string SystemID
        {
            get
            {
                return _systemID;
            }
            set
            {
                _systemID = (value == null) ? string.Empty : value;
            }
        }
    }
}
