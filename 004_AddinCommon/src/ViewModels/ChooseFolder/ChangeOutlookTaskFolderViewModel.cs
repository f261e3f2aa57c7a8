/*
 * Lets the user pick or create the Outlook folder for tasks; the base class gets the task item
 * type, and a newly created folder is saved as the task folder setting.
 */
using Microsoft.Office.Interop.Outlook;
using Shared.Core;
using Shared.Extensions;

namespace Addin.Common.ViewModels.ChooseFolder
{
    public class ChangeOutlookTaskFolderViewModel : ChooseOutlookFolderBaseViewModel
    {
        public override void AddWizardNewItem()
        {
            var selectedFolder = this.AddNewFolderWithParams("new-outlook-task-folder".Translate(),
                "Enter Outlook task folder name".Translate());
            // A null result means no folder was created, so the stored task setting stays
            // unchanged.
            if (selectedFolder != null)
                Configuration.Settings.Instance.UpdateOrCreateOutlookTaskFolder(selectedFolder);
        }


        public ChangeOutlookTaskFolderViewModel() : base(OlItemType.olTaskItem)
        {
            this.LabelText = "please-select-outlook-tasks-folder".Translate();
            this.NewItemBtnLabel = "new-outlook-task-folder".Translate();
        }
    }
}
