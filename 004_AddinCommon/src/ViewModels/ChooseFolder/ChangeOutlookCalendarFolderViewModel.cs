/*
 * Lets the user pick or create the Outlook folder for appointments; the base class gets the
 * appointment item type, and a newly created folder is saved as the calendar folder setting.
 */
using Microsoft.Office.Interop.Outlook;
using Shared.Core;
using Shared.Extensions;
namespace Addin.Common.ViewModels.ChooseFolder
{
    public class ChangeOutlookCalendarFolderViewModel : ChooseOutlookFolderBaseViewModel
    {
        public override void AddWizardNewItem()
        {
            var selectedFolder = this.AddNewFolderWithParams("new outlook calendar".Translate(),
                "Enter Outlook calendar name".Translate());
            // A null result means no folder was created, so the stored setting stays unchanged.
            if (selectedFolder != null)
                Configuration.Settings.Instance.UpdateOrCreateOutlookCalendarFolder(selectedFolder);
        }


        public ChangeOutlookCalendarFolderViewModel() : base(OlItemType.olAppointmentItem)
        {
            this.LabelText = "please-select-outlook-calendar".Translate();
            this.NewItemBtnLabel = "new outlook calendar".Translate();
        }
    }
}
