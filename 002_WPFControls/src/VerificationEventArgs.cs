using System;

namespace WPFControls
{
    /// <summary>
    /// Details passed with a verification event to the dialog's LogVerificationEvents action.
    /// </summary>
    public class VerificationEventArgs : EventArgs
    {
    }
}
