/*
 * User control for managing Google accounts. Its constructor sets a GmailAccountsViewModel, built
 * with the control itself, as the data context. The add button goes to that view model, while each
 * row's refresh and delete buttons go to the GoogleAccountViewModel bound to the clicked element.
 * A tooltip style dictionary is merged into the control's resources during initialization.
 */
using Addin.Common.ViewModels;
using System;
using System.Windows;
using WPFControls.Templates.UserControls;

namespace Addin.Common.Controls
{
    /// <summary>
    /// Interaction logic for GoogleAccountsList.xaml
    /// </summary>
    public partial class GoogleAccountsList : MultiLangModernUserControl
    {
        public GoogleAccountsList()
        {
            InitializeComponent();

            // OnAddAccountClick casts DataContext back to GmailAccountsViewModel, so replacing the
            // data context with anything else makes that cast throw.
            this.DataContext = new GmailAccountsViewModel(this);
        }

        protected override void OnInitialized(EventArgs e)
        {
            ResourceDictionary dict = new ResourceDictionary();
            dict.Source = new Uri("pack://application:,,,/WPFControls;component/Templates/CustomizedWindow/ToolTipStyle.xaml",
                                  UriKind.Absolute);
            // The dictionary goes into this control's own resources, so the tooltip style applies
            // inside this control and not application-wide.
            this.Resources.MergedDictionaries.Add(dict);

            base.OnInitialized(e);
        }

        private void OnAddAccountClick(object sender, RoutedEventArgs e)
        {
            ((GmailAccountsViewModel)DataContext).AddGoogleAccount();
        }

        /// <summary>
        /// Signs the row's account in again: GoogleAccountViewModel.Refresh calls
        /// GmailAccountsViewModel.AddUpdateGoogleAccount with the account's user name.
        /// </summary>
        private void OnRefreshClick(object sender, RoutedEventArgs e)
        {
            ((GoogleAccountViewModel)((FrameworkElement)sender).DataContext).Refresh();
        }

        /// <summary>
        /// GoogleAccountViewModel.Delete asks for confirmation, then calls GmailAccountsViewModel.Delete.
        /// </summary>
        private void OnDeleteClick(object sender, RoutedEventArgs e)
        {
            ((GoogleAccountViewModel)((FrameworkElement)sender).DataContext).Delete();
        }
    }
}
