/*
 * A details-view ListView that lists accounts in three columns: an enable checkbox, the account
 * name and a folder name. Mouse clicks record the row and column being worked on in mEditedItem
 * and mEditedSubitem. Later calls such as UpdateFolderForCurrentItem, DeleteCurrentItem and the
 * context menu actions then act on that recorded row. Changes are reported to the host through
 * OnAccountChanged, SelectedItemChanged and OnFolderClick rather than stored here. A hidden
 * CustomEdit child serves as an in-place editor: ShowEditLabel places it over a cell, and losing
 * focus commits its text through HandleLabelChange. Checking a row can start re-authorization
 * through SyncManager, and without a verified license only one row stays checked.
 */
using System.Windows.Forms;
using System.ComponentModel;
using RalneLia.Communication;
using System.Drawing;
using System;
using System.Linq;
using Shared.Core;
using Addin.Common.Configuration;
using WPFControls.Dialogs;


namespace RalneLia.Factories.DialogsAndControls
{
    public partial class AccountsList : ListView
    {
        #region Events
        
        public event EventHandler<GenericEventArgs<GmailAccount>> OnSignedIn;

        /// <summary>
        /// Raised with an EditedAccountArgs for deletions, folder changes, renames and password
        /// edits. The list updates its own cells but leaves persisting the change to the handler.
        /// </summary>
        public EventHandler<EditedAccountArgs> OnAccountChanged;
        public EventHandler<SelectedItemArgs> SelectedItemChanged;
        public EventHandler OnFolderClick;

        #endregion

        #region Variables

        /// <summary>
        /// Index of the row that the next action applies to, or -1 when none is recorded. It is a
        /// plain index, so it points at a different row once an earlier row is removed.
        /// </summary>
        private int mEditedSubitem = -1;
        private int mEditedItem = -1;
        private bool mIsPasswordEdited = false;
        private bool IsEditing = false;
        private bool mAddingNew = false;
        private bool handlerCalled = false;
        /// <summary>
        /// While true, checking a row skips the refresh-token prompt. Set it with SetIsLoading
        /// around bulk AddItem calls.
        /// </summary>
        private bool loadingData = false;

        private IContainer components = null;
        private ColumnHeader Check;
        private ColumnHeader Account;
        private ColumnHeader Folder;
        private CustomEdit label;

        #endregion

        #region Construction	
        public AccountsList()
        {
            InitializeComponent();
            MouseUp += new MouseEventHandler(OnItemMouseClick);
            MouseWheel += new MouseEventHandler(OnItemMouseWheel);
            MouseMove += new MouseEventHandler(AccountsList_MouseMove);
            MouseLeave += new EventHandler(AccountsList_MouseLeave);
            // Runs for every change of check state, including those made in code by AddItem and by
            // this handler itself. An uncheck passes through both branches without effect.
            ItemChecked += (s, e) =>
            {
                if (!loadingData && e.Item.Checked)
                {
                    //Check for refresh token (only for OAuth accounts)
                    var account = Settings.Instance.GmailCredentials.FirstOrDefault(x => x.Username == e.Item.Name);

                    // An empty refresh token means the account must be authorized again before it
                    // can be enabled. Declining the prompt or closing it leaves the row unchecked.
                    if (string.IsNullOrEmpty(account.RefreshToken))
                    {
                        var login = new YesNoDialog("Google accounts management", "In order to enable account, you should be re-authorized by Google. Do you want to do it now?");
                        login.ShowDontShowAgainCheckbox(false);
                        var shown = login.ShowDialog();
                        if (shown != null && shown.Value)
                        {
                            //Open new
                            AddAndEditNewItem((addedAccount) =>
                            {
                                //Behave like the account wizard wasn't opened on disabled account
                                e.Item.Checked = addedAccount != null && addedAccount.Username == e.Item.Name;

                                //Check the entered account if different than the unchecked account
                                if (addedAccount != null && addedAccount.Username != e.Item.Name)
                                {
                                    e.Item.Checked = false;
                                    var items = Items.Find(addedAccount.Username, true);
                                    if (items.Count() != 0)
                                    {
                                        items[0].Checked = true;
                                    }
                                }
                            });
                        }
                        else
                        {
                            e.Item.Checked = false;
                        }
                          
                    }
                }
                
                //lock the other accounts should only one account be enabled
                if (!Licensing.Verify() && e.Item.Checked)
                {
                    foreach (ListViewItem item in Items)
                    {
                        if (item != e.Item)
                            item.Checked = false;
                    }
                }
            };
            label.ReturnPressed += new EventHandler(OnReturnPressed);
            label.EscPressed += new EventHandler(OnEscPressed);
        }

        private void AccountsList_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
        }
        private void AccountsList_MouseMove(object sender, MouseEventArgs args)
        {
            ListViewHitTestInfo lg = this.HitTest(args.Location);
            if (lg.Item != null && lg.Item.SubItems != null
                && lg.Item.SubItems.IndexOf(lg.SubItem) == 3)
                Cursor.Current = Cursors.Hand;
        }
        private void AccountsList_MouseLeave(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.Default;
        }
        #endregion

        #region Interface


        /// <summary>
        /// Deletes the current item.
        /// </summary>
        public void DeleteCurrentItem()
        {
            // mEditedItem is cleared before deleting, since the removal shifts the indices of
            // later rows.
            if (mEditedItem != -1)
            {
                var item = mEditedItem;
                mEditedItem = -1;
                mEditedSubitem = -1;
                DeleteItem(item);
            }
            if (IsEditing)
            {
                label.Hide();
                label.Text = "";
            }
        }

        /// <summary>
        /// Updates the folder for current item.
        /// </summary>
        /// <param name="folder">New folder.</param>
        public void UpdateFolderForCurrentItem(OutlookFolderInfo folder)
        {
            // Acts only when a click has recorded a row. It writes the folder name into column 2
            // and reports the account name from column 1 together with the folder object.
            if (mEditedItem != -1)
            {
                var args = new EditedAccountArgs();
                args.deleted = false;
                args.newPasswordSet = false;
                args.account = Items[mEditedItem].SubItems[1].Text;
                Items[mEditedItem].SubItems[2].Text = folder.FolderName;
                args.newFolder = folder;
                if (OnAccountChanged != null)
                    OnAccountChanged(this, args);
            }
        }
        /// <summary>
        /// Carries one change to a row. account is the name in column 1 before the change, or the
        /// new name while a new row is being added. newAccount is the renamed value, newPassword is
        /// the typed password when newPasswordSet is true, newFolder is a chosen folder, and
        /// deleted marks a removal.
        /// </summary>
        public class EditedAccountArgs : EventArgs
        {
            public string account;
            public string newAccount;
            public string newPassword;
            public OutlookFolderInfo newFolder;
            public bool newPasswordSet;
            public bool deleted;
        }
        public class SelectedItemArgs : EventArgs
        {
            public bool selected;
        }

        public void SetIsLoading(bool isLoading)
        {
            loadingData = isLoading;
        }

        /// <summary>
        /// Adds an account item to the list.
        /// </summary>
        public void AddItem(string username, bool isEnabled, string folderName)
        {
            // Column 0 holds no text because it only shows the checkbox. Name is set to the
            // username so that Items.Find and the ItemChecked lookup can find the row by account.
            Items.Add(new ListViewItem(new string[] { "", username, folderName }) { Name = username });
            // Setting Checked after the row is in the list raises ItemChecked, so the prompt and
            // the single-account rule apply unless SetIsLoading(true) was called first.
            Items[Items.Count - 1].Checked = isEnabled;
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Adds new item for selected field.
        /// </summary>
        public void AddAndEditNewItem(Action<GmailAccount> onAccountAction = null)
        {
            // The result reaches OnNewAccountAdded and then onAccountAction, when given.
            SyncManager.AddNewGmailAccount((account) =>
            {
                OnNewAccountAdded(account);
                if (onAccountAction != null)
                    onAccountAction(account);
            });
        }
        private void OnAddClicked(object sender, EventArgs args)
        {
            AddAndEditNewItem();
        }

        /// <summary>
        /// Deletes the item after clicking "Delete" item from context menu.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="args">Event's argument.</param>
        private void OnDeleteClicked(object sender, EventArgs args)
        {
            DeleteItem(mEditedItem);
        }

        /// <summary>
        /// Deletes the item.
        /// </summary>
        /// <param name="item">The item.</param>
        private void DeleteItem(int item)
        {
            // A value of -1 does nothing. Otherwise OnAccountChanged is raised with deleted set
            // before the row is removed, while column 1 still holds the account name.
            if (item != -1)
            {
                var args = new EditedAccountArgs();
                args.deleted = true;
                args.account = Items[item].SubItems[1].Text;
                if (OnAccountChanged != null)
                    OnAccountChanged(this, args);
                Items.RemoveAt(item);

                if (Items.Count != 0)
                {
                    // Scrolls the last row into view when the rows plus one more row's height fit
                    // in the client area. For example, 4 rows of 20 pixels need 100, which fits in
                    // a 120-pixel list, so row 3 is made visible.
                    if ((Items.Count + 1) * Items[0].Bounds.Height <= ClientSize.Height)
                    {
                        EnsureVisible(Items.Count - 1);
                    }
                }

                // After any deletion the host is told that no row is selected.
                if (SelectedItemChanged != null)
                {
                    SelectedItemArgs selectedItemArgs = new SelectedItemArgs();
                    selectedItemArgs.selected = false;
                    SelectedItemChanged(this, selectedItemArgs); ;
                }
            }
        }

        /// <summary>
        /// Occurs when mouse wheel is scrolled.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="args">Event's argument.</param>
        private void OnItemMouseWheel(object sender, MouseEventArgs args)
        {
            // mEditedItem and mAddingNew are cleared before focus returns to the list, so a wheel
            // scroll discards an open edit instead of committing it.
            if (IsEditing)
            {
                label.Hide();
                IsEditing = false;
                mEditedItem = -1;
                mAddingNew = false;
                Focus();
            }
        }

        /// <summary>
        /// Occurs when item is clicked
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="args">Event's argument.</param>
        private void OnItemMouseClick(object sender, MouseEventArgs args)
        {
            if (IsEditing)
            {
                return;
            }

            // Get the location of any click the user makes.
            ListViewHitTestInfo info = HitTest(args.Location);

            // SelectedItemChanged fires on every mouse button release; selected is true only when
            // the pointer is over a row.
            SelectedItemArgs selectedItemArgs = new SelectedItemArgs();
            selectedItemArgs.selected = info.Item != null;
            if (SelectedItemChanged != null)
                SelectedItemChanged(this, selectedItemArgs);

            // Right-click displays a context menu with Add New and Delete options.
            if (args.Button == MouseButtons.Right)
            {
                ContextMenu contextMenu =
                    new ContextMenu(new MenuItem[] { new MenuItem("Add New") });

                contextMenu.MenuItems[0].Click += new EventHandler(OnAddClicked);
                if (info.Item != null)
                {
                    contextMenu.MenuItems.Add(new MenuItem("Delete"));
                    contextMenu.MenuItems[1].Click += new EventHandler(OnDeleteClicked);
                    // The row under the pointer is recorded so that Delete knows which row to
                    // remove. A right-click on empty space keeps the previous value.
                    mEditedItem = info.Item.Index;
                }

                // Determine where context menu should be displayed.
                contextMenu.Show(this, args.Location);
            }

            // Left-click selects the clicked item; a click on the folder column requests a folder.
            if (args.Button == MouseButtons.Left && info.Item != null && info.SubItem != null)
            {

                // A click on the checkbox column returns before anything is recorded, so it leaves
                // mEditedItem unchanged.
                if (info.Item.SubItems.IndexOf(info.SubItem) == 0) //CheckBox clicked
                    return;
                mEditedItem = info.Item.Index;
                mEditedSubitem = info.Item.SubItems.IndexOf(info.SubItem);
                // Column 2 is the folder column. OnFolderClick lets the host pick a folder, which
                // it can apply with UpdateFolderForCurrentItem to the row recorded just above.
                if (info.Item.SubItems.IndexOf(info.SubItem) == 2)
                {
                    if (OnFolderClick != null)
                        OnFolderClick(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Occurs when edit is lost focus to close it.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="args">Event's argument.</param>
        private void OnEditLostFocus(object sender, EventArgs args)
        {
            // The editor's text is committed whenever the editor loses focus, however it was
            // closed.
            HandleLabelChange();
            label.Hide();
            IsEditing = false;
            Parent.Invalidate(Bounds, true);
        }

        private void HandleLabelChange()
        {
            // Calls made while a previous call is still running return at once.
            if (handlerCalled)
                return;

            handlerCalled = true;
            bool found = false;
            // Nothing is reported unless the editor text was changed (ShowEditLabel resets Edited)
            // and a row is recorded.
            if (label.Edited && mEditedItem != -1)
            {
                var args = new EditedAccountArgs();
                args.deleted = false;
                args.newPasswordSet = mIsPasswordEdited;
                args.account = Items[mEditedItem].SubItems[1].Text;
                if (mIsPasswordEdited)
                {
                    // The password is never shown in the list: the cell gets a fixed mask, and the
                    // typed text goes only into the event args.
                    Items[mEditedItem].SubItems[mEditedSubitem].Text = "**********";
                    args.newPassword = label.Text;
                    found = true;
                }
                else
                {
                    // An empty name is rejected, and so is a name already in column 1 of another
                    // row. In both cases found is false and no event is raised.
                    if (label.Text != "")
                    {
                        found = true;
                        foreach (ListViewItem item in Items)
                        {
                            if (item.Index != mEditedItem && item.SubItems[1].Text == label.Text)
                            {
                                ErrorDialog.ShowError("The same account already exists. Enter unique name");
                                found = false;
                                break;
                            }
                        }
                        if (found)
                        {
                            Items[mEditedItem].SubItems[mEditedSubitem].Text = label.Text;
                            args.newAccount = label.Text;
                            // A row being added has no earlier name, so account carries the new
                            // name as well.
                            if (mAddingNew)
                                args.account = label.Text;
                        }
                    }
                }
                if (OnAccountChanged != null)
                {
                    if (found)
                        OnAccountChanged(this, args);
                }
            }
            // A new row whose name was empty or rejected is removed again, so no nameless or
            // duplicate row remains.
            if (mAddingNew)
            {
                if (label.Text == "" || !found)
                {
                    DeleteItem(mEditedItem);
                    mEditedItem = -1;
                }
            }
            handlerCalled = false;
        }
        /// <summary>
        /// Shows the edit label.
        /// </summary>
        /// <param name="item">Item.</param>
        /// <param name="subitem">Subitem.</param>
        /// <param name="text">Text.</param>
        /// <param name="password">if set to <c>true</c> text is password.</param>
        private void ShowEditLabel(int item, int subitem, string text, bool password)
        {
            // Make sure the item is visible.
            EnsureVisible(item);

            // Font and bounds come from mEditedItem and mEditedSubitem rather than from the item
            // and subitem arguments, so those fields must already point at the cell being edited.
            if (label.Font.Name != Items[mEditedItem].Font.Name)
                label.Font = Items[mEditedItem].Font;

            // Determine the bounds of the sub-item's text.
            Rectangle bounds = Items[mEditedItem].SubItems[mEditedSubitem].Bounds;

            // Adjust the position of the label
            label.Location = new Point(bounds.Left + 6, bounds.Top + 2);
            // The editor sits 6 pixels in from the cell's left edge and 2 pixels down, and is
            // shrunk by the same amounts so it stays inside the cell. For example, a 190-pixel
            // column gives a 184-pixel editor.
            label.Size = new Size(Columns[mEditedSubitem].Width - 6, bounds.Height - 2);

            // Set the value of the label, make it visible and put it on top.
            label.Visible = true;
            label.Text = text;
            label.UseSystemPasswordChar = password;
            // Cleared so that HandleLabelChange acts only if the user types something.
            label.Edited = false;
            label.Show();
            label.Focus();
        }
        private void OnReturnPressed(object sender, EventArgs e)
        {
            // Moving focus to the list takes it away from the editor, so the LostFocus handler
            // commits the text.
            label.Hide();
            Focus();
        }
        private void OnEscPressed(object sender, EventArgs e)
        {
            // mEditedItem is reset before the editor is hidden, so the commit that follows the
            // lost focus finds no row. A row being added is deleted first.
            IsEditing = false;
            if (mAddingNew)
                DeleteItem(mEditedItem);
            mEditedItem = -1;
            label.Hide();
            Focus();
        }
        //Needed to resize key column
        private void AccountsList_Resize(object sender, EventArgs e)
        {
            // Column 0 keeps a fixed width for the checkbox, and the remaining width is split
            // between the two text columns. For example, a 400-pixel client area gives 190 pixels
            // each.
            Columns[0].Width = 21;
            int iRest = (ClientSize.Width / 2)-10;
            Columns[1].Width = iRest;
            Columns[2].Width = iRest;
        }
        #endregion
        #region Overrides
        /// <summary>
        /// The editor is a child control placed at fixed coordinates, so it is closed on scrolling
        /// rather than left over a row that has moved.
        /// </summary>
        protected override void WndProc(ref Message msg)
        {
            //Closes the editor when the list is scrolled
            if (msg.Msg == 0x0115 || msg.Msg == 0x0114)
            {	//WM_VSCROLL, WM_HSCROLL
                if (IsEditing)
                {
                    IsEditing = false;
                    mEditedItem = -1;
                    label.Hide();
                }
            }
            base.WndProc(ref msg);
        }

        #endregion
        protected void On_GotFocus(object sender, EventArgs e)
        {
            Parent.Invalidate(Bounds, true);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The width of 45 given to Check is replaced by 21 at the first Resize. The editor's
        /// LostFocus is wired here, which is how any focus change out of the editor reaches
        /// HandleLabelChange.
        /// </summary>
        private void InitializeComponent()
        {
            this.Check = new ColumnHeader();
            this.Account = new ColumnHeader();
            this.Folder = new ColumnHeader();
            this.label = new CustomEdit();
            this.SuspendLayout();
            // 
            // Check
            // 
            this.Check.Text = "";
            this.Check.Width = 45;
            // 
            // Account
            // 
            this.Account.Text = "Google Account";
            // 
            // Folder
            // 
            this.Folder.Text = "Outlook Contacts Folder";
            // 
            // label
            // 
            this.label.BorderStyle = BorderStyle.None;
            this.label.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.label.Location = new Point(0, 0);
            this.label.Name = "label";
            this.label.Size = new Size(100, 13);
            this.label.TabIndex = 0;
            this.label.Visible = false;
            this.label.LostFocus += new EventHandler(this.OnEditLostFocus);
            // 
            // AccountsList
            // 
            this.CheckBoxes = true;
            this.Columns.AddRange(new ColumnHeader[] {
            this.Check,
            this.Account,
            this.Folder});
            this.Controls.Add(this.label);
            this.FullRowSelect = true;
            this.Name = "Accounts";
            this.TabIndex = 23;
            this.UseCompatibleStateImageBehavior = false;
            this.View = View.Details;
            this.ItemSelectionChanged += new ListViewItemSelectionChangedEventHandler(this.AccountsList_ItemSelectionChanged);
            this.GotFocus += new EventHandler(this.On_GotFocus);
            this.Resize += new EventHandler(this.AccountsList_Resize);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
