/*
 * Lets the user pick or create the Outlook folder for contacts; the base class gets the contact
 * item type, and a newly created folder is saved as the contacts folder setting.
 */
using Microsoft.Office.Interop.Outlook;
using Shared.Core;
using Shared.Extensions;

namespace Addin.Common.ViewModels.ChooseFolder
{
    public class ChangeOutlookContactFolderViewModel : ChooseOutlookFolderBaseViewModel
    {
        public override void AddWizardNewItem()
        {
            var selectedFolder = this.AddNewFolderWithParams("new-outlook-contacts-folder".Translate(),
                "Enter Outlook contacts folder name".Translate());
            // A null result means no folder was created, so the stored contacts setting stays
            // unchanged.
            if (selectedFolder != null)
                Configuration.Settings.Instance.UpdateOrCreateOutlookContactFolder(selectedFolder);
        }

        public ChangeOutlookContactFolderViewModel() : base(OlItemType.olContactItem)
        {
            this.LabelText = "please-select-outlook-contacts-folder".Translate();
            this.NewItemBtnLabel = "new-outlook-contacts-folder".Translate();
        }
    }
}
