/*
 * Receives progress, results and settings changes from the synchronization service through the
 * IStateCallback methods of CallbackReciever and turns each one into a .NET event, or, for
 * UpdateConfigOptions, into writes to the shared Settings instance. Callers subscribe to the
 * events before the service starts calling back, because a callback with no subscriber is dropped.
 * CallbackEventArgs and ReturnValueEventArgs carry the payloads. SyncPipeMsgBox shows a modal
 * error box with a fixed request for feedback appended.
 */
using System;
using System.ServiceModel;
using Addin.Common.Configuration;
using Shared.Communication;
using Shared.Core;

namespace RalneLia.Communication
{
    public class SyncPipeMsgBox
    {
        public SyncPipeMsgBox()
        {
        }

        /// <summary>
        /// Shared by every call to Error. While it is true, further calls return without showing
        /// anything, so only one error box is open at a time. It is reset once the box is closed.
        /// </summary>
        static bool fPipeMsgIsOpen = false;
        public static void Error(string text, bool fStill = false)
        {
            if (fPipeMsgIsOpen)
                return; // no need to show same popup several times
            
            fPipeMsgIsOpen = true;
            // The appended tail is split so that its first letter comes from the chosen branch.
            // With fStill the text gains "If you are still experiencing with the issue, please
            // send us…". Otherwise it gains two line breaks and then "Please send us…".
            text += (fStill ? 
                String.Format("If you are still experiencing with the issue, p") :
                String.Format("{0}{0}P", System.Environment.NewLine)) +
                String.Format("lease send us a Feedback mail (open Help Section and click \"Send Feedback\", a new mail will be generated with attached all necessary log files).{0}We will investigate situation and reply you shortly.", System.Environment.NewLine);
            // MessageBox.Show blocks until the user closes the box, and that is what keeps the
            // flag set for as long as the box is visible.
            System.Windows.Forms.MessageBox.Show(text, Shared.Constants.ProductInfo.GenerateDialogCaption(), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            fPipeMsgIsOpen = false;
        }
    }
    /// <summary>
    /// CallbackEventArgs represents event arguments of Callback event.
    /// Callback event is raised every time state of synchronization is changed.
    /// </summary>
    public class CallbackEventArgs : EventArgs
    {
        public int Percent { get; set; }
        public string State { get; set; }
        public CallbackEventArgs(int percent, string state)
        {
            Percent = percent;
            State = state;
        }
    }
    /// <summary>
    /// ReturnValueEventArgs represents event arguments of ValueReturned event.
    /// ValueReturned event is raised by server every time values from server need to be returned to client.
    /// </summary>
    public class ReturnValueEventArgs : EventArgs
    {
        public object Value { get; set; }
        public ReturnValueEventArgs(object value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// ServiceKnownType registers GoogleCalendarInfo as a known type for data contract
    /// serialization, so instances of it can be carried where the contract declares a broader type.
    /// </summary>
    [ServiceKnownType(typeof(GoogleCalendarInfo))]
    public class CallbackReciever : IStateCallback
    {
        public event EventHandler<CallbackEventArgs> Callback;
        /// <summary>
        /// ReturnResult, ReturnCalendars and ReturnAccount all raise ValueReturned, so a handler
        /// tells the payloads apart by the runtime type of ReturnValueEventArgs.Value.
        /// </summary>
        public event EventHandler<ReturnValueEventArgs> ValueReturned;
        public event EventHandler TaskCompleted;
        public event EventHandler<ReturnValueEventArgs> UpdateCurrentDateHandler;
        public event EventHandler<ReturnValueEventArgs> ActionResultHandler;

        #region Implementation of IStateCallback

        public void UpdateState(int percent, string state)
        {
            if (Callback != null)
                Callback(this, new CallbackEventArgs(percent, state));
        }

        public void UpdateConfigOptions(ConfigChangesInfo info)
        {
            // Each nullable option in info overwrites its setting only when it has a value; a null
            // keeps the current setting. For example, a null ShowDeleteDialog leaves
            // ShowDeleteContacts unchanged.
            Settings.Instance.ShowDeleteContacts = info.ShowDeleteDialog ?? Settings.Instance.ShowDeleteContacts;
            Settings.Instance.DeleteContactsResult = info.DeleteDialogResult ?? Settings.Instance.DeleteContactsResult;
            Settings.Instance.ShowDeleteAppointments = info.ShowDeleteAppointmentsDialog ?? Settings.Instance.ShowDeleteAppointments;
            Settings.Instance.DeleteAppointmentsResult = info.DeleteAppointmentsDialogResult ?? Settings.Instance.DeleteAppointmentsResult;
            // CleanCategories is only ever turned off here, never on. A missing
            // CleanupGoogleGroups value leaves it as it is.
            var cleanup = info.CleanupGoogleGroups ?? Settings.Instance.CleanCategories;
            if (!cleanup && Settings.Instance.CleanCategories)
            {
                Settings.Instance.CleanCategories = cleanup;
            }
        }

        public void ReturnResult(SyncCalendarsResult result)
        {
            if (ValueReturned != null)
                ValueReturned(this, new ReturnValueEventArgs(result));
        }

        public void ReturnCalendars(GetCalendarsResult result)
        {
            if (ValueReturned != null)
                ValueReturned(this, new ReturnValueEventArgs(result));
        }

        public void ReturnAccount(GmailAccount result)
        {
            if (ValueReturned != null)
                ValueReturned(this, new ReturnValueEventArgs(result));
        }

        public void WorkCompleted()
        {
            if (TaskCompleted != null)
                TaskCompleted(this, EventArgs.Empty);
        }

        /// <summary>
        /// The date arrives as a string and is passed on unparsed as the event value.
        /// </summary>
        public void UpdateCurrentDate(string sOnlineCurDate)
        {
            if (UpdateCurrentDateHandler != null)
                UpdateCurrentDateHandler(this, new ReturnValueEventArgs(sOnlineCurDate));
        }

        public void ActionResult(object result)
        {
            if (ActionResultHandler != null)
                ActionResultHandler(this, new ReturnValueEventArgs(result));
        }

        #endregion
    }
}
