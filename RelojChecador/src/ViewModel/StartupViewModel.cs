/*
 * Makes sure two settings exist at startup: the app version, and AppKey, a generated Guid that
 * RelojChecadorViewModel reads as SucursalDbId. Each is written and saved only when missing, so
 * later runs keep the first values.
 */
using GalaSoft.MvvmLight;
using RelojChecador.Properties;
using System;
using System.Deployment.Application;
using System.Reflection;

namespace RelojChecador.ViewModel
{
    public class StartupViewModel : ViewModelBase
    {
        private bool _isBusy;

        public StartupViewModel()
        {
            if (string.IsNullOrEmpty(Settings.Default.AppVersion))
            {
                Settings.Default.AppVersion = version;
                Settings.Default.Save();
            }

            if (Settings.Default.AppKey == Guid.Empty)
            {
                Settings.Default.AppKey = Guid.NewGuid();
                Settings.Default.Save();
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy == value)
                {
                    return;
                }

                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        /// <summary>
        /// Returns the ClickOnce deployment version when the app is network-deployed, and otherwise
        /// the executing assembly's version.
        /// </summary>
        private string version
        {
            get
            {
                Assembly assembly = Assembly.GetExecutingAssembly();

                var version = string.Empty;
                if (ApplicationDeployment.IsNetworkDeployed)
                    version = ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString();
                else if (assembly != null)
                    version = assembly.GetName().Version.ToString();

                return version;
            }
        } 
    }
}
