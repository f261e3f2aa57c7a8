/*
 * Holds the contact sync options that a dialog binds to, mostly as plain auto-properties whose
 * defaults are set in the constructor. Only IsSyncToGoogleGroup raises a change notification, and
 * IsLicensed is read from the shared settings instance on every access.
 */
using Addin.Common.Configuration;

namespace Addin.Common.ViewModels.DialogWizards
{
    public class ContactRuleSettingsViewModel : ViewModelBase
    {
        #region Properties
            public bool IsLicensed
                { get { return Settings.Instance.IsLicensed; } }

            public bool IsPictureSync
                { get; set; }
            public bool IsBirthdaysSync
                { get; set; }
            public bool BypassPhoneType
                { get; set; }
            public bool IsGroupSync
                { get; set; }

            public bool IsGroupCleaning
                { get; set; }
            public bool DeleteGoogleContactWhenRemovingFromGroup
                { get; set; }

            public bool IsMyContactsOnly
                { get; set; }
            public bool IsEmailFilter
                { get; set; }
            public bool IsPhoneFilter
                { get; set; }

            private bool _SyncToGoogleGroup;
            public bool IsSyncToGoogleGroup
            {
                get
                {
                    return this._SyncToGoogleGroup;
                }
                set
                {
                    // The field is assigned before NotifyProperty, so a view that re-reads the
                    // property sees the new value.
                    DoSafe(() =>
                    {
                        this._SyncToGoogleGroup = value;
                        this.NotifyProperty("IsSyncToGoogleGroup");
                    });
                }
            }

            /// <summary>
            /// This is set once in the constructor from IsGroupSync. It does not follow later
            /// changes to IsGroupSync and raises no notification.
            /// </summary>
            public bool GroupsChkboxEnabled
                { get; set; }
        #endregion //-Properties

        public ContactRuleSettingsViewModel(bool fSyncToGoogleGroup)
        {
            this.IsPictureSync = false;
            this.IsBirthdaysSync = true;
            this.BypassPhoneType = false;
            this.IsGroupSync = false;
            this.IsGroupCleaning = false;
            this.DeleteGoogleContactWhenRemovingFromGroup = false;
            this.IsMyContactsOnly = true;
            this.IsEmailFilter = true;
            this.IsPhoneFilter = true;

            // The constructor writes the backing field rather than the property, so no change
            // notification is raised during construction.
            this._SyncToGoogleGroup = fSyncToGoogleGroup;

            this.GroupsChkboxEnabled = this.IsGroupSync;
        }
    }
}
