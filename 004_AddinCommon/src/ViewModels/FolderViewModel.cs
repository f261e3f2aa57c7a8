/*
 * Wraps either an Outlook folder or a Google collection object as a tree node for WPF binding. The
 * Outlook constructor builds the whole subtree recursively from SubFolders, while the Google
 * constructor produces a childless node. IsSelected and IsChecked share one flag, and only
 * IsChecked raises SelectionChanged. DeselectWithChildren and GetSelectedFolders walk the tree
 * depth-first through Items. IsEqual and GetItem branch on the source type fixed by the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using Addin.Common.Extensions;
using Microsoft.Office.Interop.Outlook;
using Shared.Constants;
using Shared.Core;

namespace Addin.Common.ViewModels
{
    public partial class FolderViewModel : ViewModelBase
    {
        /// <summary>
        /// Raised only from the IsChecked setter, so selection changes made through IsSelected,
        /// including DeselectWithChildren, never fire it.
        /// </summary>
        public event EventHandler SelectionChanged;

        /// <summary>
        /// Set once by whichever constructor runs; IsEqual and GetItem use it to pick Outlook or
        /// Google behavior.
        /// </summary>
        private ItemSourceType _type;
        private bool _isCheckBoxVisible;
        /// <summary>
        /// Stays null for Outlook nodes; GetGoogleItemInfo returns it unchanged.
        /// </summary>
        private dynamic _googleCollectionItem;
        private ObservableCollection<FolderViewModel> _items;
        private bool _isSelected;

        public OutlookFolderInfo Folder
        {
            get { return _folderInfo; }
        }

        public string Header { get; set; }
        public string Tag { get; set; }
        public string ToolTipText { get; set; }
        public TemplateIndex TemplateIndex { get; set; }

        public Visibility CheckBoxVisibility
        {
            get { return _isCheckBoxVisible ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// Writes the same flag as IsChecked and also notifies IsChecked so a bound check box stays
        /// in sync, but it does not raise SelectionChanged.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                NotifyProperty("BackgroundColor");
                NotifyProperty("ForegroundColor");
                NotifyProperty("IsChecked");
            }
        }

        public bool IsChecked
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                SelectionChanged?.Invoke(this, EventArgs.Empty);
                NotifyProperty("BackgroundColor");
                NotifyProperty("ForegroundColor");
                NotifyProperty("IsChecked");
            }
        }

        /// <summary>
        /// Highlights only when selected and the check box is hidden; in check-box mode selection
        /// shows in the check box and the background stays white. A new brush is created on each
        /// read.
        /// </summary>
        public SolidColorBrush BackgroundColor
        {
            get
            {
                return _isSelected && !_isCheckBoxVisible
                    ? new SolidColorBrush(Color.FromRgb(0x1E, 0x88, 0xE5))
                    : new SolidColorBrush(Color.FromRgb(0xFF, 0xFF, 0xFF));
            }
        }

        public SolidColorBrush ForegroundColor
        {
            get
            {
                return _isSelected && !_isCheckBoxVisible
                    ? new SolidColorBrush(Color.FromRgb(0xFF, 0xFF, 0xFF))
                    : new SolidColorBrush(Color.FromRgb(0x00, 0x00, 0x00));
            }
        }

        public ObservableCollection<FolderViewModel> Items
        {
            get { return _items; }
            set
            {
                _items = value;
                NotifyProperty("Items");
            }
        }

        /// <summary>
        /// Recurses through Items, which both constructors initialize; assigning null through the
        /// Items setter would make this throw.
        /// </summary>
        public void DeselectWithChildren()
        {
            IsSelected = false;

            foreach (var f in Items)
                f.DeselectWithChildren();
        }

        /// <summary>
        /// Collects in pre-order: a selected parent with one selected child yields the parent's
        /// folder first, then the child's.
        /// </summary>
        public List<OutlookFolderInfo> GetSelectedFolders()
        {
            var result = new List<OutlookFolderInfo>();

            if (IsSelected) result.Add(_folderInfo);

            foreach (var item in Items)
                result.AddRange(item.GetSelectedFolders());

            return result;
        }

        public object GetGoogleItemInfo()
        {
            return _googleCollectionItem;
        }

        /// <summary>
        /// Outlook nodes match on FolderId alone; other nodes need the same runtime type and equal
        /// DbId, so a calendar and a task list with the same DbId do not match.
        /// </summary>
        public bool IsEqual(dynamic obj)
        {
            if (_type == ItemSourceType.OutlookAccount)
                return obj.FolderId == Folder.FolderId;

            return _googleCollectionItem.GetType() == obj.GetType() && _googleCollectionItem.DbId == obj.DbId;
        }

        public object GetItem()
        {
            return _type == ItemSourceType.OutlookAccount ? Folder : _googleCollectionItem;
        }

        public FolderViewModel(OutlookFolderInfo folderInfo, OlItemType olItemsType,
            bool isCheckBoxVisible, bool showReadOnly)
        {
            _type = ItemSourceType.OutlookAccount;
            _isCheckBoxVisible = isCheckBoxVisible;
            Header = folderInfo.Name;
            Tag = folderInfo.FolderId;
            ToolTipText = folderInfo.FolderPath;
            TemplateIndex = folderInfo.FolderType.GetTemplateIndex();
            _items = new ObservableCollection<FolderViewModel>();
            _folderInfo = folderInfo;

            // With no SubFolders the node is a leaf, but Items is already an empty collection, so
            // recursive walks still work.
            if (folderInfo.SubFolders == null) return;

            foreach (var subFolder in folderInfo.SubFolders)
            {
                // A skipped read-only subfolder drops its whole subtree; kept children inherit the
                // check-box and read-only settings.
                if (showReadOnly || !subFolder.IsReadOnly)
                    _items.Add(new FolderViewModel(subFolder, olItemsType, _isCheckBoxVisible, showReadOnly));
            }
        }

        public FolderViewModel(dynamic googleItemInfo)
        {
            _type = ItemSourceType.GoogleAccount;
            _googleCollectionItem = googleItemInfo;

            // If none of these types match, TemplateIndex keeps its default value.
            if (googleItemInfo is SqliteProcessing.DbObjects.GoogleCalendar)
                TemplateIndex = TemplateIndex.GoogleCalendar;
            else if (googleItemInfo is SqliteProcessing.DbObjects.GoogleTasksList)
                TemplateIndex = TemplateIndex.Task;
            else if (googleItemInfo is SqliteProcessing.DbObjects.GoogleAccount)
                TemplateIndex = TemplateIndex.GoogleAccount;

            Header = googleItemInfo.Name;
            // Google nodes get no children, and Tag, ToolTipText and the check-box flag keep their
            // defaults, so the check box is collapsed.
            _items = new ObservableCollection<FolderViewModel>();
        }
    }
}
