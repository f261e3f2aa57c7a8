/*
 * Holds a calendar's id, name and read-only flag; each setter goes through SetProperty, which
 * stores a new value and then notifies the handlers added through the event's accessors.
 */
using System;

namespace Shared.Core
{
    /// <summary>
    /// A calendar of either side: its id, name and whether it may be written to. Changing a value
    /// raises OnObjectChanged.
    /// </summary>
    public class CalendarInfo : IChangableObject
    {
        private string mId;
        private string mName;
        private bool mIsReadOnly;
        private EventHandler OnObjectChangedEv;

        public string Id
        {
            get { return mId; }
            set { SetProperty(ref mId, value); }
        }

        public string Name
        {
            get { return mName; }
            set { SetProperty(ref mName, value); }
        }

        public bool IsReadOnly
        {
            get { return mIsReadOnly; }
            set { SetProperty(ref mIsReadOnly, value); }
        }

        public event EventHandler OnObjectChanged
        {
            add { OnObjectChangedEv += value; }
            remove { OnObjectChangedEv -= value; }
        }

        /// <summary>
        /// Uses the static object.Equals, so two nulls count as equal: setting Name from null to
        /// null, or IsReadOnly from false to false, changes nothing and raises no event.
        /// </summary>
        private void SetProperty<T>(ref T field, T value)
        {
            if (Equals(field, value))
                return;
            field = value;
            // Checked because the delegate stays null until a handler is added.
            if (OnObjectChangedEv != null)
                OnObjectChangedEv(this, EventArgs.Empty);
        }
    }
}
