using System;
using System.Collections.Generic;
using Google.Apis.Tasks.v1.Data;
using Shared.Constants;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OutlookGmailSync.Core.Tasks
{
    /// <summary>
    /// The tasks of an Outlook tasks folder or a Google task list, loaded by the wrapper that makes it.
    /// </summary>
    public class GeneralTasksList : GeneralCollection<GeneralTask>
    {
        public GeneralTasksList(Outlook.Folder folder, Action<Outlook.Folder, GeneralTasksList> loadTasks)
        {
            Type = EnumItemType.Tasks;
            Id = folder.EntryID;
            StoreId = folder.StoreID;
            Title = folder.Name;
            loadTasks(folder, this);
        }

        public GeneralTasksList(TaskList list, Action<TaskList, GeneralTasksList> loadTasks)
        {
            Type = EnumItemType.Tasks;
            Id = list.Id;
            Title = list.Title;
            loadTasks(list, this);
        }

        public string StoreId { get; private set; }

        public List<GeneralTask> Tasks
        {
            get { return Items; }
        }
    }
}
