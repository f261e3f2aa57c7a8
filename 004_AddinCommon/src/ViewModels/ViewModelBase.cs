/*
 * Base class for view models. It provides property-change notification, an OnClose event, an error
 * dialog and a wrapper that turns any exception into that dialog. It also offers UI-thread
 * execution through the dispatcher of the thread that created the instance.
 */
using System;
using System.ComponentModel;
using System.Windows.Threading;
using Addin.Common.DialogsWPF;

using Shared.Extensions;
using Shared.Constants;
using Resources = Shared.Constants.Constants.Resources;
using Addin.Common.Configuration;
using Addin.Common.Managers;

namespace Addin.Common.ViewModels
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler OnClose;

        private Dispatcher _uiDispatcher;

        public void ShowError(string errorMesssage)
        {
            var replaceDialog = new ErrorDialog(errorMesssage, true);
            replaceDialog.ShowDialog();
        }

        public void NotifyProperty(string propertyName)
        {
            // With no subscribers the call does nothing.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public void DoSafe(Action action, string errorMessage = null)
        {
            try
            {
                action();
            }
            catch
            {
                ShowError(string.IsNullOrEmpty(errorMessage) ? "error saving".Translate() : errorMessage);
            }
        }
        
        public virtual void Close()
        {
            // The base close only raises OnClose; overrides may skip it.
            if(OnClose != null)
            {
                OnClose(this, EventArgs.Empty);
            }
        }
        
        public void ExecuteOnUiThread(Action action)
        {
            // Invoke blocks the caller until the action has run on the dispatcher captured in the
            // constructor.
            _uiDispatcher.Invoke(action);
        }

        public ViewModelBase()
        {
            _uiDispatcher = Dispatcher.CurrentDispatcher;
        }
    }
}
