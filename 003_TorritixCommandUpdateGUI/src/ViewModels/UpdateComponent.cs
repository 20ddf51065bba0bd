using System.ComponentModel;
using Torritix.CommandUpdate.Query;

namespace Torritix.CommandUpdate.GUI.ViewModels
{
    /// <summary>
    /// One update of the update list: the catalog component and the user's choices about it.
    /// Selection and hiding change from the list, so both notify.
    /// </summary>
    public class UpdateComponent : INotifyPropertyChanged
    {
        private bool _isSelected;
        private bool _isHidden;

        public UpdateComponent(ComponentInfo info)
        {
            Info = info;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ComponentInfo Info { get; private set; }

        /// <summary>
        /// True when this component is installed only because another update needs it
        /// (Info.PrerequisiteFor names that update).
        /// </summary>
        public bool IsPrerequisite
        {
            get { return Info.PrerequisiteFor != null; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public bool IsHidden
        {
            get { return _isHidden; }
            set
            {
                if (_isHidden != value)
                {
                    _isHidden = value;
                    OnPropertyChanged("IsHidden");
                }
            }
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
