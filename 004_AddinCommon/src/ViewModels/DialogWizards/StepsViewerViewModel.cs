/*
 * Drives a row of step markers from one ActiveStep index. Setting the index updates every step's
 * flags, and adding steps hooks up their mouse-up events and recomputes the last step. A click on
 * a step is reported as its index through OnReguestStepChange rather than changing ActiveStep
 * directly.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Shared.Core;

namespace Addin.Common.ViewModels.DialogWizards
{
    public class StepsViewerViewModel : ViewModelBase
    {
        private int _activeStep;
        public int ActiveStep
        {
            get { return _activeStep; }
            // There is no range check. A negative value leaves every step pending, and a value at
            // or past Count marks every step done with none active.
            set
            {
                _activeStep = value;
                UpdateItems();
            }
        }

        public event EventHandler<GenericEventArgs<int>> OnReguestStepChange;

        public ObservableCollection<StepsViewerStepViewModel> StepsList
        {
            get;
            set;
        }

        private void UpdateItems()
        {
            // Example with four steps and ActiveStep 2: steps 0 and 1 become done, step 2 becomes
            // active, and step 3 is neither.
            for (int i = 0; i < StepsList.Count; i++)
            {
                if (i < _activeStep)
                {
                    StepsList[i].IsDone = true;
                    StepsList[i].IsActive = false;
                }
                else if (i == _activeStep)
                {
                    StepsList[i].IsDone = false;
                    StepsList[i].IsActive = true;
                }
                else
                {
                    StepsList[i].IsDone = false;
                    StepsList[i].IsActive = false;
                }
            }
        }

        private void OnItemMouseUp(object sender, EventArgs e)
        {
            // IndexOf gives -1 if the sender is no longer in the list.
            var itemIndex = StepsList.IndexOf((StepsViewerStepViewModel)sender);

            if (OnReguestStepChange != null)
            {
                OnReguestStepChange(this, new GenericEventArgs<int>(itemIndex));
            }
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    ((StepsViewerStepViewModel)item).OnMouseUpEvent += OnItemMouseUp;
                }
            }

            // The last-step flag is recomputed over the whole list, because an insert or removal
            // can change which step is last.
            for (int i = 0; i < StepsList.Count; i++)
            {
                StepsList[i].IsLast = i == (StepsList.Count - 1);
            }

            UpdateItems();
        }

        /// <summary>
        /// Handlers are detached first because the Reset notification that Clear raises carries no
        /// item list to unsubscribe.
        /// </summary>
        public void Clear()
        {
            foreach(var step in StepsList)
            {
                step.OnMouseUpEvent -= OnItemMouseUp;
            }
            StepsList.Clear();
        }

        public StepsViewerViewModel()
        {
            StepsList = new ObservableCollection<StepsViewerStepViewModel>();
            StepsList.CollectionChanged += OnCollectionChanged;
        }
    }
}
