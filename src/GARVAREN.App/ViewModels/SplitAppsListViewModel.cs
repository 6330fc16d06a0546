/*
 * Edits the list of programs used for split tunnelling. Activation copies the saved list into
 * MainListApplications, or starts empty when that list is null. Browsing adds chosen files that
 * are not yet listed, and removing drops one entry. Both then call Save, which writes the list
 * back to the user settings, publishes a copy and saves the settings file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Caliburn.Micro;
using GARVAREN.App.Models;
using GARVAREN.App.Properties;
using GARVAREN.Entity.Models;
using GARVAREN.Service.Helper;
using Microsoft.Win32;

namespace GARVAREN.App.ViewModels
{
    /// <summary>
    /// Settings' dialog for the applications that split tunnelling routes through the VPN: browse for programs,
    /// remove them. Each change is kept in Common.UserSettings.SelectedApps and told with OnSelectSpecificApplication.
    /// </summary>
    public class SplitAppsListViewModel : Screen
    {
        private readonly IEventAggregator _events;
        private BindableCollection<ApplicationListModel> _mainListApplications = new BindableCollection<ApplicationListModel>();
        private bool _onLoad;

        public SplitAppsListViewModel(IEventAggregator events)
        {
            _events = events;
        }

        public string AddRemoveProgramHeading => Resources.AddRemoveProgramHeading;

        public BindableCollection<ApplicationListModel> MainListApplications
        {
            get { return _mainListApplications; }
            set
            {
                _mainListApplications = value;
                NotifyOfPropertyChange(() => MainListApplications);
            }
        }

        /// <summary>
        /// True while browsed programs are being added.
        /// </summary>
        public bool OnLoad
        {
            get { return _onLoad; }
            set
            {
                _onLoad = value;
                NotifyOfPropertyChange(() => OnLoad);
            }
        }

        protected override void OnActivate()
        {
            // The bindable list is a copy, so the saved list changes only when Save assigns a new
            // one.
            MainListApplications = new BindableCollection<ApplicationListModel>(Common.UserSettings.SelectedApps ?? Enumerable.Empty<ApplicationListModel>());
        }

        public void OpenFileBrowser()
        {
            var dialog = new OpenFileDialog { Filter = Resources.ApplicationsFileFilter, Multiselect = true };
            // A cancelled dialog returns before Save, so nothing is published or written.
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            OnLoad = true;
            // Paths already listed are skipped regardless of case: with C:\Apps\Tool.exe listed,
            // picking c:\apps\tool.exe adds nothing.
            foreach (var path in dialog.FileNames.Where(x => !MainListApplications.Any(a => string.Equals(a.Path, x, StringComparison.OrdinalIgnoreCase))))
            {
                // The version resource's description names the entry; a program without one, such
                // as C:\Apps\tool.exe, is listed as tool.
                var description = FileVersionInfo.GetVersionInfo(path).FileDescription;
                MainListApplications.Add(new ApplicationListModel
                {
                    Name = string.IsNullOrWhiteSpace(description) ? Path.GetFileNameWithoutExtension(path) : description,
                    Path = path
                });
            }
            OnLoad = false;
            // Save runs even when every chosen file was already listed.
            Save();
        }

        public void RemoveApplication(ApplicationListModel application)
        {
            MainListApplications.Remove(application);
            Save();
        }

        public void CancelApplication()
        {
            TryClose(false);
        }

        private void Save()
        {
            Common.UserSettings.SelectedApps = MainListApplications.ToList();
            // Subscribers get their own collection, so later edits here do not change what they
            // received.
            _events.PublishOnUIThread(new OnSelectSpecificApplication { Applications = new BindableCollection<ApplicationListModel>(MainListApplications) });
            Common.SaveSettings();
        }
    }
}
