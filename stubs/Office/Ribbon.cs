// Stand-in for the VSTO ribbon types (Microsoft.Office.Tools.Ribbon, Microsoft.Office.Tools.Common): the
// members that 004 AddinActionsManager calls, just enough for it to compile. No ribbon is built here (the
// add-in's ribbon is absent, see the README). This is not VSTO.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Tools.Ribbon
{
    public class RibbonControlEventArgs : EventArgs
    {
        public RibbonControl Control { get; set; }
    }

    public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);

    public abstract class RibbonComponent
    {
        public string Name { get; set; }
        /// <summary>Typed dynamic: the add-in keeps strings and enum positions in it and compares them as such.</summary>
        public dynamic Tag { get; set; }
        public RibbonComponent Parent { get; set; }
    }

    public abstract class RibbonControl : RibbonComponent
    {
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
    }

    public class RibbonButton : RibbonControl
    {
        public string Label { get; set; }
        public event RibbonControlEventHandler Click;

        public void PerformClick() => Click?.Invoke(this, new RibbonControlEventArgs { Control = this });
    }

    public class RibbonCheckBox : RibbonControl
    {
        public string Label { get; set; }
        public bool Checked { get; set; }
        public event RibbonControlEventHandler Click;

        public void PerformClick() => Click?.Invoke(this, new RibbonControlEventArgs { Control = this });
    }

    public class RibbonDropDownItem : RibbonComponent
    {
        public string Label { get; set; }
    }

    public class RibbonDropDown : RibbonControl
    {
        public string Label { get; set; }
        public IList<RibbonDropDownItem> Items { get; } = new List<RibbonDropDownItem>();
        public int SelectedItemIndex { get; set; }
        public RibbonDropDownItem SelectedItem
        {
            get { return SelectedItemIndex >= 0 && SelectedItemIndex < Items.Count ? Items[SelectedItemIndex] : null; }
        }
        public event RibbonControlEventHandler SelectionChanged;

        public void PerformSelectionChanged() => SelectionChanged?.Invoke(this, new RibbonControlEventArgs { Control = this });
    }

    public class RibbonMenu : RibbonControl
    {
        public string Label { get; set; }
        public IList<RibbonControl> Items { get; } = new List<RibbonControl>();
    }
}
