/*
 * Holds contact-sync choices as settable properties: the source and conflict types, a settings
 * folder path, and separate email and phone filter flags.
 */
using Shared.Constants;

namespace CommunicationCore.Core
{
    public class SyncSettings
    {
        public EnumContactsSourceTypes SourceType { get; set; }
        public EnumConflictTypes ConflictType { get; set; }

        public string SettingsFolderPath { get; set; }
        public bool FilterContactsByEmail { get; set; }
        public bool FilterContactsByPhone { get; set; }
    }
}
