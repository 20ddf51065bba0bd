/*
 * Wraps one display string; the setter turns null into an empty string, so Text never returns
 * null.
 */
namespace Torritix.CommandUpdate.Inventory
{
    public class InvColDisplay
    {
        private string _text = string.Empty;

        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                if (value != null)
                {
                    _text = value;
                }
                else
                {
                    _text = string.Empty;
                }
            }
        }
    }
}
