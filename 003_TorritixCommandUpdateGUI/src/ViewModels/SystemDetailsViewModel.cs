using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using Torritix.Clarity.MVVM;
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.Inventory;

namespace Torritix.CommandUpdate.GUI.ViewModels
{
    /// <summary>
    /// View model of the system details window: the system (model, service tag, operating system,
    /// BIOS), the devices of the last scan's inventory, the devices the user ignores, and the
    /// export of the inventory file and of the diagnostics (the log folder as a zip file). The
    /// details are read again each time the window opens.
    /// </summary>
    public class SystemDetailsViewModel : INotifyPropertyChanged
    {
        private const string InventoryFileName = "Inventory.xml";
        private const string DiagnosticsFileName = "Diagnostics.zip";

        private DelegateCommand _exportInventoryCmd;
        private DelegateCommand _exportDiagnosticsCmd;

        public SystemDetailsViewModel()
        {
            Devices = new ObservableCollection<InvColDevice>();
            IgnoredDevices = new ObservableCollection<IgnoredComponent>();
            ListSortState.Keep(Devices, GUISettings.Default.SystemDetailsSortColumn, GUISettings.Default.SystemDetailsSortDirection, sort =>
            {
                GUISettings.Default.SystemDetailsSortColumn = sort.PropertyName;
                GUISettings.Default.SystemDetailsSortDirection = sort.Direction;
            });
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Chassis kind, shown as a picture through SystemTypeToImageConverter.
        /// </summary>
        public SystemType SystemType { get; private set; }

        public string SystemName { get; private set; }

        public string ServiceTag { get; private set; }

        public string OperatingSystem { get; private set; }

        public string BiosVersion { get; private set; }

        /// <summary>
        /// False while there is no readable inventory (the system was not scanned yet); the
        /// device list is then empty.
        /// </summary>
        public bool IsInventoryAvailable { get; private set; }

        public ObservableCollection<InvColDevice> Devices { get; private set; }

        public ObservableCollection<IgnoredComponent> IgnoredDevices { get; private set; }

        public ICommand ExportInventoryCommand
        {
            get { return _exportInventoryCmd ?? (_exportInventoryCmd = new DelegateCommand(ExportInventory)); }
        }

        public ICommand ExportDiagnosticsCommand
        {
            get { return _exportDiagnosticsCmd ?? (_exportDiagnosticsCmd = new DelegateCommand(ExportDiagnostics)); }
        }

        public void Load()
        {
            try
            {
                Commands api = MainViewModel.ApiCommand;
                SystemType = api.GetSystemType();
                SystemName = api.GetSystemModelName();
                ServiceTag = api.GetSystemServiceTag();
                OperatingSystem = api.GetOperatingSystemFullDisplayString();
                BiosVersion = api.GetBiosVersion();

                // Null when the inventory is missing or unreadable.
                List<InvColDevice> devices = api.GetSystemDevicesFromInventory();
                IsInventoryAvailable = devices != null;
                Devices.Clear();
                if (devices != null)
                {
                    devices.ForEach(Devices.Add);
                }

                // Null when the ignore list could not be read.
                IgnoreList ignored = api.GetIgnoredDevices();
                IgnoredDevices.Clear();
                if (ignored != null && ignored.IgnoreItemList != null)
                {
                    ignored.IgnoreItemList.ForEach(IgnoredDevices.Add);
                }

                // An empty name tells bindings that every property may have changed.
                OnPropertyChanged(string.Empty);
            }
            catch (Exception ex)
            {
                MainViewModel.ApplicationError(ex, "GUI-SDVM1", ApplicationErrorType.Error, true);
            }
        }

        /// <summary>
        /// Copies the inventory file of the last scan; with none, ExportInventory throws and the
        /// error is shown.
        /// </summary>
        private void ExportInventory()
        {
            try
            {
                string path = AskExportPath(InventoryFileName, "localExportInventoryFilter");
                if (path != null)
                {
                    MainViewModel.ApiCommand.ExportInventory(path);
                }
            }
            catch (Exception ex)
            {
                MainViewModel.ApplicationError(ex, "GUI-SDVM2", ApplicationErrorType.Error, true);
            }
        }

        /// <summary>
        /// Zips the log folder; ExportDiagnostics logs its own errors and answers false.
        /// </summary>
        private void ExportDiagnostics()
        {
            try
            {
                string path = AskExportPath(DiagnosticsFileName, "localExportDiagnosticsFilter");
                if (path != null && !MainViewModel.ApiCommand.ExportDiagnostics(path))
                {
                    App.ShowWindowAlert("localExportDiagnosticsFailed", MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                MainViewModel.ApplicationError(ex, "GUI-SDVM3", ApplicationErrorType.Error, true);
            }
        }

        /// <summary>
        /// The file the user picks, or null when the dialog is cancelled.
        /// </summary>
        private static string AskExportPath(string fileName, string filterResourceId)
        {
            SaveFileDialog dialog = new SaveFileDialog()
            {
                FileName = fileName,
                Filter = App.LoadResource<string>(filterResourceId)
            };
            return dialog.ShowDialog() == true ? dialog.FileName : null;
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
