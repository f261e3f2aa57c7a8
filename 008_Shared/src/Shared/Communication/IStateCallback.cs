namespace Shared.Communication
{
    using Shared.Core;
    using System.ServiceModel;

    /// <summary>
    /// The client side of ISyncManager: the agent reports progress, changed options and results
    /// through it.
    /// </summary>
    public interface IStateCallback
    {
        [OperationContract(IsOneWay = true)]
        void UpdateState(int percent, string state);

        [OperationContract(IsOneWay = true)]
        void UpdateConfigOptions(ConfigChangesInfo info);

        [OperationContract(IsOneWay = true)]
        void ReturnResult(SyncCalendarsResult result);

        [OperationContract(IsOneWay = true)]
        void ReturnCalendars(GetCalendarsResult result);

        [OperationContract(IsOneWay = true)]
        void ReturnAccount(GmailAccount result);

        [OperationContract(IsOneWay = true)]
        void ActionResult(object result);

        [OperationContract(IsOneWay = true)]
        void WorkCompleted();

        [OperationContract(IsOneWay = true)]
        void UpdateCurrentDate(string sOnlineCurDate);
    }

    /// <summary>
    /// Options the agent changed during a run; a null value means "no change".
    /// </summary>
    public class ConfigChangesInfo
    {
        public bool? ShowDeleteDialog { get; set; }
        public bool? DeleteDialogResult { get; set; }
        public bool? ShowDeleteAppointmentsDialog { get; set; }
        public bool? DeleteAppointmentsDialogResult { get; set; }
        public bool? CleanupGoogleGroups { get; set; }
    }
}
