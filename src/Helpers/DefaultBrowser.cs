/*
 * Keeps one shared pending default-browser choice that bindings can watch. It commits the choice
 * through the control when settings are applied, or reverts it when the window closes.
 */
using System.ComponentModel;
using BrowserManagerGUI.Wrappers;

namespace BrowserManagerGUI.Helpers
{
    class DefaultBrowser : INotifyPropertyChanged
    {
        private string _browserId;
        private bool _changed;

        static DefaultBrowser()
        {
            Instance = new DefaultBrowser();
        }

        public static DefaultBrowser Instance { get; private set; }

        public static void ApplyChanges()
        {
            Instance.InternalApplyChanges();
        }

        public static void DiscardChanges()
        {
            Instance.InternalDiscardChanges();
        }

        #region Public members

        public event PropertyChangedEventHandler PropertyChanged;
        
        public string BrowserId
        {
            get { return _browserId; }
            // On Win8 the incoming value is ignored: the control's DefaultBrowser is set to the
            // translated "select_another" item and the id is re-read from the control. In both
            // cases the choice is marked pending.
            set
            {
                if (ManagerBrowser.Ctrl.IsWin8)
                {
                    ManagerBrowser.Ctrl.DefaultBrowser = ManagerBrowser.Ctrl.get_TranslatedItem("select_another");
                    _browserId = ManagerBrowser.Ctrl.DefaultBrowserId;
                }
                else
                {
                    _browserId = value;
                }
                _changed = true;
                OnPropertyChanged("BrowserId");
            }
        }
        #endregion

        private DefaultBrowser()
        {
            _browserId = ManagerBrowser.Ctrl.DefaultBrowserId;
            _changed = false;
        }

        private void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        private void InternalApplyChanges()
        {
            // Clearing the flag first makes a second apply do nothing. On Win8 the setter has
            // already talked to the control, and elsewhere an empty id is never sent.
            if (!_changed)
                return;
            _changed = false;

            if (ManagerBrowser.Ctrl.IsWin8)
                return;

            if (!string.IsNullOrEmpty(_browserId))
                ManagerBrowser.Ctrl.SetDefaultBrowserById(_browserId);
        }

        private void InternalDiscardChanges()
        {
            // Reverts only a Win8 change that is still pending; after a successful apply the flag
            // is false, so closing does nothing.
            if (!ManagerBrowser.Ctrl.IsWin8 || !_changed)
                return;
            ManagerBrowser.Ctrl.DefaultBrowser = "Revert changing";
        }
    }
}
