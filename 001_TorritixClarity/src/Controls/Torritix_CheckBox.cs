using System.Windows.Controls;

namespace Torritix.Clarity.Controls
{
    /// <summary>
    /// CheckBox with the Clarity look; its style is keyed by this type in ResourceLibrary.xaml.
    /// </summary>
    public class Torritix_CheckBox : CheckBox
    {
    }
}
