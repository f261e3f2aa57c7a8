/*
 * Picks a tree-node template for a FolderViewModel by testing the runtime type of its
 * FolderObject. Outlook folders are split by item type and read-only flag, and Google calendars
 * and task lists by read-only flag. Google groups go by id, root and read-only state, and Google
 * accounts by type alone. Items that are not FolderViewModel get null, and so does any
 * FolderObject of an unlisted type. An unset template property also yields null.
 */
using System.Windows;
using System.Windows.Controls;

using Shared.Core;
using Addin.Common.ViewModels.ChooseFolder;
using Microsoft.Office.Interop.Outlook;
using SqliteProcessing.DbObjects;

namespace Addin.Common.ResourceDictionaries
{
    public class TreeViewTemplateSelector : DataTemplateSelector
    {
        public DataTemplate RootFolderTemplate { get; set; }
        public DataTemplate ChildCalendarFolderTemplate { get; set; }
        public DataTemplate ChildTaskFolderTemplate { get; set; }
        public DataTemplate ChildContactFolderTemplate { get; set; }
        public DataTemplate ChildReadOnlyCalendarFolderTemplate { get; set; }
        public DataTemplate ChildReadOnlyTaskFolderTemplate { get; set; }
        public DataTemplate ChildReadOnlyContactFolderTemplate { get; set; }
        public DataTemplate GoogleCalendarTemplate { get; set; }

        public DataTemplate GoogleAccountTemplate { get; set; }
        public DataTemplate GoogleGroupRootTemplate { get; set; }
        public DataTemplate GoogleSubGroupTemplate { get; set; }
        public DataTemplate GoogleReadOnlySubGroupTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (!(item is FolderViewModel folderViewModel))
                return null;
            if (folderViewModel.FolderObject is OutlookFolderInfo)
            {
                switch (((OutlookFolderInfo)folderViewModel.FolderObject).FolderType)
                {
                    // Calendar, contact and task folders each split on IsReadOnly. For example, a
                    // read-only olTaskItem folder gets ChildReadOnlyTaskFolderTemplate.
                    case OlItemType.olAppointmentItem:
                        if (((OutlookFolderInfo)folderViewModel.FolderObject).IsReadOnly)
                            return ChildReadOnlyCalendarFolderTemplate;
                        return ChildCalendarFolderTemplate;
                    case OlItemType.olContactItem:
                        if (((OutlookFolderInfo)folderViewModel.FolderObject).IsReadOnly)
                            return ChildReadOnlyContactFolderTemplate;
                        return ChildContactFolderTemplate;
                    case OlItemType.olTaskItem:
                        if (((OutlookFolderInfo)folderViewModel.FolderObject).IsReadOnly)
                            return ChildReadOnlyTaskFolderTemplate;
                        return ChildTaskFolderTemplate;
                    // Any other Outlook item type, such as a mail folder, gets RootFolderTemplate.
                    default:
                        return RootFolderTemplate;
                }
            }
            // Google calendars and task lists use the same calendar and task templates as Outlook
            // folders with matching read-only state.
            if (folderViewModel.FolderObject is GoogleCalendar)
            {
                if(((GoogleCalendar)folderViewModel.FolderObject).IsReadOnly)
                    return ChildReadOnlyCalendarFolderTemplate;
                return ChildCalendarFolderTemplate;
            }
            if (folderViewModel.FolderObject is GoogleTasksList)
            {
                if (((GoogleTasksList)folderViewModel.FolderObject).IsReadOnly)
                    return ChildReadOnlyTaskFolderTemplate;
                return ChildTaskFolderTemplate;
            }
            if (folderViewModel.FolderObject is GoogleGroup gg)
            {
                // A group with a null or empty GoogleIdString gets RootFolderTemplate before
                // IsRoot or IsReadOnly are looked at.
                if (string.IsNullOrEmpty(gg.GoogleIdString))
                    return RootFolderTemplate;

                // IsRoot is tested before IsReadOnly, so a root group that is also read-only still
                // gets GoogleGroupRootTemplate.
                if (gg.IsRoot)
                    return GoogleGroupRootTemplate;
                if (gg.IsReadOnly)
                    return GoogleReadOnlySubGroupTemplate;
                return GoogleSubGroupTemplate;
            }
            if (folderViewModel.FolderObject is GoogleAccount)
            {
                return GoogleAccountTemplate;
            }
            // Reached when FolderObject is null or of a type not tested above.
            return null;
        }
    }
}
