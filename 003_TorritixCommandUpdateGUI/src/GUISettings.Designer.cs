namespace Torritix.CommandUpdate.GUI
{


	[global::System.Configuration.SettingsProvider(typeof(global::Torritix.CommandUpdate.Preferences.PreferencesSettingsProvider))]
	[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
	public sealed class GUISettings : global::System.Configuration.ApplicationSettingsBase
	{
		private static GUISettings defaultInstance = (GUISettings)global::System.Configuration.SettingsBase.Synchronized(new GUISettings());

		public GUISettings()
		{
			this.SettingChanging += new global::System.Configuration.SettingChangingEventHandler(OnSettingValueChanging);
			this.PropertyChanged += new global::System.ComponentModel.PropertyChangedEventHandler(OnSettingPropertyChangeCommit);
			this.SettingsSaving += new global::System.Configuration.SettingsSavingEventHandler(OnSettingsSave);
		}

		private void OnSettingPropertyChangeCommit(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
		{
			try
			{
				this.Save();
			}
			catch (System.Exception)
			{
			}
		}

		private void OnSettingValueChanging(object sender, global::System.Configuration.SettingChangingEventArgs e)
		{
			object newValue = e.NewValue;
		}

		private void OnSettingsSave(object sender, global::System.ComponentModel.CancelEventArgs e)
		{
		}

		public static GUISettings Default => defaultInstance;

		[global::System.Configuration.DefaultSettingValue("False")]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.UserScopedSetting]
		public bool ExpandCriticality
		{
			get
			{
				return (bool)this["ExpandCriticality"];
			}
			set
			{
				this["ExpandCriticality"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue("False")]
		public bool ExpandUpdateType
		{
			get
			{
				return (bool)this["ExpandUpdateType"];
			}
			set
			{
				this["ExpandUpdateType"] = value;
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.UserScopedSetting]
		[global::System.Configuration.DefaultSettingValue("False")]
		public bool ExpandDeviceCategory
		{
			get
			{
				return (bool)this["ExpandDeviceCategory"];
			}
			set
			{
				this["ExpandDeviceCategory"] = value;
			}
		}

		[global::System.Configuration.DefaultSettingValue("False")]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.UserScopedSetting]
		public bool AutoReboot
		{
			get
			{
				return (bool)this["AutoReboot"];
			}
			set
			{
				this["AutoReboot"] = value;
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue("1000")]
		[global::System.Configuration.UserScopedSetting]
		public double Width
		{
			get
			{
				return (double)this["Width"];
			}
			set
			{
				this["Width"] = value;
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue("600")]
		[global::System.Configuration.UserScopedSetting]
		public double Height
		{
			get
			{
				return (double)this["Height"];
			}
			set
			{
				this["Height"] = value;
			}
		}

		[global::System.Configuration.DefaultSettingValue("Normal")]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.UserScopedSetting]
		public global::System.Windows.WindowState WindowState
		{
			get
			{
				return (global::System.Windows.WindowState)this["WindowState"];
			}
			set
			{
				this["WindowState"] = value;
			}
		}

		[global::System.Configuration.DefaultSettingValue("")]
		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		public string SystemDetailsSortColumn
		{
			get
			{
				return (string)this["SystemDetailsSortColumn"];
			}
			set
			{
				this["SystemDetailsSortColumn"] = value;
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue("Ascending")]
		[global::System.Configuration.UserScopedSetting]
		public global::System.ComponentModel.ListSortDirection SystemDetailsSortDirection
		{
			get
			{
				return (global::System.ComponentModel.ListSortDirection)this["SystemDetailsSortDirection"];
			}
			set
			{
				this["SystemDetailsSortDirection"] = value;
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue("")]
		[global::System.Configuration.UserScopedSetting]
		public string UpdateHistorySortColumn
		{
			get
			{
				return (string)this["UpdateHistorySortColumn"];
			}
			set
			{
				this["UpdateHistorySortColumn"] = value;
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue("Ascending")]
		[global::System.Configuration.UserScopedSetting]
		public global::System.ComponentModel.ListSortDirection UpdateHistorySortDirection
		{
			get
			{
				return (global::System.ComponentModel.ListSortDirection)this["UpdateHistorySortDirection"];
			}
			set
			{
				this["UpdateHistorySortDirection"] = value;
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.UserScopedSetting]
		[global::System.Configuration.DefaultSettingValue("")]
		public string ActivityLogSortColumn
		{
			get
			{
				return (string)this["ActivityLogSortColumn"];
			}
			set
			{
				this["ActivityLogSortColumn"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting]
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.DefaultSettingValue("Ascending")]
		public global::System.ComponentModel.ListSortDirection ActivityLogSortDirection
		{
			get
			{
				return (global::System.ComponentModel.ListSortDirection)this["ActivityLogSortDirection"];
			}
			set
			{
				this["ActivityLogSortDirection"] = value;
			}
		}
	}
}
