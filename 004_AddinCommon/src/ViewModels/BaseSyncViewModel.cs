/*
 * Base for sync dialog view models that hold a list of account groups and a parent window, with
 * UpdateAccountsList supplied by derived classes. Loaded attaches _actnPostUpdate to the window's
 * Closed event. When the window is an ObjectSyncDialog and the account list is empty, Loaded fades
 * in a tooltip above the add-account button. The tooltip is removed when it closes;
 * AddGoogleAccount closes it before starting the account flow.
 */
using RalneLia.Communication;
using Shared.Extensions;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Addin.Common.DialogsWPF;
using Addin.Common.ViewModels;
using System.Windows.Controls.Primitives;
using WPFControls.Utilities;

namespace Addin.Common.ViewModels
{
    public abstract class BaseSyncViewModel : ViewModelBase
    {
        public Window ParentWindow { get; protected set; }
        private ToolTip _initialToolTip;

        public List<ISyncRelationGroupViewModel> Accounts { get; set; }
        protected Action _actnPostUpdate;
        public double verticalScrollBarWidth => SystemParameters.VerticalScrollBarWidth;

        /// <summary>
        /// Unsubscribes, then clears the button's tooltip and the field, so the hint does not
        /// reappear on hover.
        /// </summary>
        private void TooltipClosed(object sender, RoutedEventArgs e)
        {
            if (sender is ToolTip toolTip)
            {
                toolTip.Closed -= TooltipClosed;
            }

            if (!(ParentWindow is ObjectSyncDialog objectSyncDialog)) return;
            objectSyncDialog.AddAccountButton.ToolTip = null;
            _initialToolTip = null;
        }

        public void AddGoogleAccount()
        {
            // Setting IsOpen to false raises Closed, which runs TooltipClosed.
            if (_initialToolTip != null) _initialToolTip.IsOpen = false;
            SyncManager.Instance.AddRefreshGoogleAccount(null, UpdateAccountsList);
        }

        protected abstract void UpdateAccountsList();

        protected BaseSyncViewModel()
        {
            
        }

        /// <summary>
        /// ParentWindow must be set before this call. Each call adds another Closed handler.
        /// </summary>
        public void Loaded()
        {
            ParentWindow.Closed += (s, e) =>
            {
                _actnPostUpdate?.Invoke();
            };

            // A null list gives null != 0, which returns, so the hint appears only for a non-null
            // empty list.
            if (Accounts?.Count != 0) return;
            if (!(ParentWindow is ObjectSyncDialog objectSyncDialog)) return;
            
            // Opacity starts at 0 so that the animation below fades the tooltip in over one
            // second.
            _initialToolTip = new ToolTip
            {
                Content = "add-google-account-sync-rule-message".Translate(),
                PlacementTarget = objectSyncDialog.AddAccountButton,
                Placement = PlacementMode.Top,
                HorizontalOffset = 20,
                VerticalOffset = -10,
                Opacity = 0
            };
            _initialToolTip.Closed += TooltipClosed;


            objectSyncDialog.AddAccountButton.ToolTip = _initialToolTip;
            _initialToolTip.IsOpen = true;
            AnimationUtilities.AnimateOpacity(_initialToolTip, 0, 1, TimeSpan.FromSeconds(1));
        }
    }
}
