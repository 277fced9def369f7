using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using CalvaRex.Drawer.GuiComponents.Annotations;

namespace Calvarex.Drawer.Main
{
	public class RecentFileManager : INotifyPropertyChanged
	{
		/// <summary>
		/// Implements the singleton pattern, use RecentFileManager.Instance to get the object of the singleton class
		/// </summary>
		private static RecentFileManager instance;
		/// <summary>
		/// Stays null if the constructor's read throws.
		/// </summary>
		private List<string> recentFiles;

		private RecentFileManager()
		{
			try
			{
				// Load recent file list
				var recentFileList = new List<string>();
				for (var i = 0; i < 5; i++)
				{
					// Missing keys give null; blanks are dropped below, so list positions need not
					// match key numbers.
					recentFileList.Add(ConfigurationManager.AppSettings[string.Format("RecentFile{0}", i)]);
				}

				RecentFiles = recentFileList.Where(i => !string.IsNullOrWhiteSpace(i)).ToList();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Singleton pattern
		/// </summary>
		public static RecentFileManager Instance
		{
			get { return instance ?? (instance = new RecentFileManager()); }
		}

		/// <summary>
		/// With no file name the stored list is only rewritten and reloaded.
		/// </summary>
		public void UpdateRecentFiles(string fileName = null)
		{
			// Any failure is swallowed and leaves RecentFiles unchanged.
			try
			{
				// Load recent file list
				var recentFileList = new List<string>();
				for (var i = 0; i < 5; i++)
				{
					recentFileList.Add(ConfigurationManager.AppSettings[string.Format("RecentFile{0}", i)]);
				}

				if (!string.IsNullOrWhiteSpace(fileName))
				{
					// Check if the path is already in the array, if it is, move it in first position.
					// Otherwise, put it in first position, overwriting the last element
					var index = recentFileList.IndexOf(fileName);
					if (index == -1)
					{
						if (recentFileList.Count < 5) recentFileList.Add("");
						index = recentFileList.Count - 1;
					}
					for (var i = index; i > 0; i--)
					{
						recentFileList[i] = recentFileList[i - 1];
					}
					recentFileList[0] = fileName;
				}

				// Write changes to file
				var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
				for (var i = 0; i < recentFileList.Count; i++)
				{
					if (config.AppSettings.Settings[string.Format("RecentFile{0}", i)] == null)
						config.AppSettings.Settings.Add(string.Format("RecentFile{0}", i), recentFileList[i]);
					else
						config.AppSettings.Settings[string.Format("RecentFile{0}", i)].Value = recentFileList[i];
				}

				config.Save(ConfigurationSaveMode.Modified);
				// Drops the cached section so the next AppSettings read sees the saved values.
				ConfigurationManager.RefreshSection("appSettings");

				// Update instance property
				RecentFiles = recentFileList.Where(i => !string.IsNullOrWhiteSpace(i)).ToList();
			}
			catch (Exception)
			{
			}
		}

		public List<string> RecentFiles
		{
			get { return recentFiles; }
			private set
			{
				// The list is replaced rather than edited, so every change reaches bindings
				// through this setter.
				recentFiles = value;
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("RecentFiles"));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged(string propertyName)
		{
			var handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
