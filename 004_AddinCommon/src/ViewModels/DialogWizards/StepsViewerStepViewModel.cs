/*
 * Represents one step marker in a steps viewer. It carries an image kind plus done, active and
 * last flags, and each flag notifies bound views when it is set. A mouse-up from the view is
 * passed on as an event to any subscriber.
 */
using Shared.Core;
using System;

namespace Addin.Common.ViewModels.DialogWizards
{
    public class StepsViewerStepViewModel : ViewModelBase
    {
        public enum ImageType
        {
            None,
            Google,
            Outlook,
            Preferences
        }

        private ImageType _imageTypeValue;
        public ImageType ImageTypeValue
        {
            get { return _imageTypeValue; }
            set
            {
                _imageTypeValue = value;
                this.NotifyProperty("ImageTypeValue");
            }
        }

        private bool _isActive;
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                _isActive = value;
                this.NotifyProperty("IsActive");
            }
        }

        private bool _isDone;
        public bool IsDone
        {
            get { return _isDone; }
            set
            {
                _isDone = value;
                this.NotifyProperty("IsDone");
            }
        }

        private bool _isLast;
        public bool IsLast
        {
            get
            {
                return _isLast;
            }
            set
            {
                // Unlike the other setters, IsLast notifies only on a real change. Recomputing it
                // for every step after each list change therefore raises no repeated
                // notifications.
                if (value != _isLast)
                {
                    _isLast = value;
                    NotifyProperty("IsLast");
                }
            }
        }

        public event EventHandler OnMouseUpEvent;

        public void OnMouseUp()
        {
            // The null check means no exception is thrown when no listener is subscribed.
            if (OnMouseUpEvent != null)
            {
                OnMouseUpEvent(this, EventArgs.Empty);
            }
        }

        public StepsViewerStepViewModel(ImageType imageType = ImageType.None)
        {
            ImageTypeValue = imageType;
        }
    }
}
