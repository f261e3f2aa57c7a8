// Stand-in for a Google tasks client (see the README); not Google's library. Google.Apis.Tasks.v1: the
// tasks service that lists and inserts the signed-in user's task lists, and lists, inserts, updates and
// deletes their tasks, in the stand-in store (Store.cs). It signs in like the GData services (Client.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using Google.Apis.Tasks.v1.Data;
using Google.GData.Client;

namespace Google.Apis.Tasks.v1.Data
{
    public class TaskList
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public DateTime Updated { get; set; }
    }

    /// <summary>A task; Due is a date (midnight UTC), Completed the time it was completed.</summary>
    public class Task
    {
        public const string NeedsAction = "needsAction";
        public const string CompletedStatus = "completed";

        public string Id { get; set; }
        public string Title { get; set; }
        public string Notes { get; set; }
        public DateTime? Due { get; set; }
        public DateTime? Completed { get; set; }
        /// <summary>"needsAction" or "completed"; a task written without one needs action.</summary>
        public string Status { get; set; }
        public DateTime Updated { get; set; }
    }
}

namespace Google.Apis.Tasks.v1
{
    public class TasksService : Service
    {
        public TasksService(string applicationName) : base(applicationName) { }

        public List<TaskList> GetTaskLists() =>
            GoogleStore.Read(User, account => account.TaskLists.Select(ToTaskList).ToList());

        public TaskList InsertTaskList(TaskList list) => GoogleStore.Change(User, account =>
        {
            var made = new StoredTaskList { Id = GoogleStore.NewId(), Title = list.Title, Updated = GoogleStore.Now() };
            account.TaskLists.Add(made);
            return ToTaskList(made);
        });

        public List<Task> GetTasks(string taskListId) =>
            GoogleStore.Read(User, account => GoogleStore.CloneAll(FindList(account, taskListId).Tasks));

        public Task InsertTask(string taskListId, Task task) => GoogleStore.Change(User, account =>
        {
            var added = GoogleStore.Clone(task);
            added.Id = GoogleStore.NewId();
            Stamp(added);
            FindList(account, taskListId).Tasks.Add(added);
            return GoogleStore.Clone(added);
        });

        public Task UpdateTask(string taskListId, Task task) => GoogleStore.Change(User, account =>
        {
            var tasks = FindList(account, taskListId).Tasks;
            var index = tasks.FindIndex(t => t.Id == task.Id);
            if (index < 0) { throw GoogleStore.Refused("404 Not Found", "no task " + task.Id + " in list " + taskListId); }
            tasks[index] = GoogleStore.Clone(task);
            Stamp(tasks[index]);
            return GoogleStore.Clone(tasks[index]);
        });

        public void DeleteTask(string taskListId, string taskId) => GoogleStore.Change(User, account =>
            FindList(account, taskListId).Tasks.RemoveAll(t => t.Id == taskId) > 0 ? true : throw GoogleStore.Refused("404 Not Found", "no task " + taskId));

        /// <summary>
        /// Sets the update time and keeps status and completion time together (a task completed without a
        /// time is completed now; one that needs action has none) and the due date a date.
        /// </summary>
        internal static void Stamp(Task task)
        {
            task.Updated = GoogleStore.Now();
            bool done = task.Status == Task.CompletedStatus || (task.Status == null && task.Completed != null);
            task.Status = done ? Task.CompletedStatus : Task.NeedsAction;
            task.Completed = done ? task.Completed ?? GoogleStore.Now() : (DateTime?)null;
            task.Due = task.Due == null ? (DateTime?)null : DateTime.SpecifyKind(task.Due.Value.Date, DateTimeKind.Utc);
        }

        private static StoredTaskList FindList(StoredAccount account, string id) =>
            account.TaskLists.FirstOrDefault(l => l.Id == id) ?? throw GoogleStore.Refused("404 Not Found", "no task list " + id);

        private static TaskList ToTaskList(StoredTaskList stored) => new TaskList { Id = stored.Id, Title = stored.Title, Updated = stored.Updated };
    }
}
