using System.Windows;
using Shared.Constants;

namespace WPFControls.Dialogs
{
    /// <summary>
    /// Information and error messages with an OK button, under the product caption.
    /// </summary>
    public static class SimpleDialog
    {
        public static void ShowInfo(string sText)
        {
            MessageBox.Show(sText, ProductInfo.GenerateDialogCaption(), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static void ShowError(string sText)
        {
            MessageBox.Show(sText, ProductInfo.GenerateDialogCaption(), MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
