// Stand-in for Office's command bars (Microsoft.Office.Core, office.dll): the members that the add-in's
// Outlook 2003 menu and toolbar (004 MenuToolBar, AddinActionsManager) call, with working objects behind
// them, so that a host can build the toolbar and raise a button's Click (Execute). This is not Office;
// see the README.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
    public enum MsoControlType
    {
        msoControlCustom = 0,
        msoControlButton = 1,
        msoControlEdit = 2,
        msoControlDropdown = 3,
        msoControlComboBox = 4,
        msoControlPopup = 10
    }

    public enum MsoBarPosition
    {
        msoBarLeft = 0,
        msoBarTop = 1,
        msoBarRight = 2,
        msoBarBottom = 3,
        msoBarFloating = 4,
        msoBarPopup = 5,
        msoBarMenuBar = 6
    }

    public enum MsoBarType
    {
        msoBarTypeNormal = 0,
        msoBarTypeMenuBar = 1,
        msoBarTypePopup = 2
    }

    public enum MsoButtonStyle
    {
        msoButtonAutomatic = 0,
        msoButtonIcon = 1,
        msoButtonCaption = 2,
        msoButtonIconAndCaption = 3
    }

    public enum MsoButtonState
    {
        msoButtonUp = 0,
        msoButtonDown = -1,
        msoButtonMixed = 2
    }

    /// <summary>A button's Click; CancelDefault set to true suppresses the button's built-in action.</summary>
    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    /// <summary>A combo box's Change.</summary>
    public delegate void _CommandBarComboBoxEvents_ChangeEventHandler(CommandBarComboBox Ctrl);

    /// <summary>The command bars' OnUpdate (raised when a bar is moved, shown or hidden).</summary>
    public delegate void _CommandBarsEvents_OnUpdateEventHandler();

    /// <summary>A control on a command bar.</summary>
    public class CommandBarControl
    {
        private static int nextId = 1;

        public CommandBarControl(CommandBar parent, MsoControlType type, int id)
        {
            Parent = parent;
            Type = type;
            // Each custom control gets its own running number as Id here; in Office, every custom
            // control reports Id 1.
            Id = id != 0 ? id : nextId++;
            Enabled = true;
            Visible = true;
        }

        public int Id { get; }
        public MsoControlType Type { get; }
        public CommandBar Parent { get; }
        public string Caption { get; set; } = string.Empty;
        public string Tag { get; set; } = string.Empty;
        public string TooltipText { get; set; } = string.Empty;
        public string Parameter { get; set; } = string.Empty;
        public bool Enabled { get; set; }
        public bool Visible { get; set; }
        public bool BeginGroup { get; set; }
        public int Index => Parent == null ? 0 : Parent.Controls.IndexOf(this) + 1;

        /// <summary>Runs the control's action, as a click does (a button raises Click).</summary>
        public virtual void Execute() { }

        public void Delete(object Temporary = null)
        {
            Parent?.Controls.Remove(this);
        }
    }

    public class CommandBarButton : CommandBarControl
    {
        public CommandBarButton(CommandBar parent, int id) : base(parent, MsoControlType.msoControlButton, id) { }

        public MsoButtonStyle Style { get; set; }
        public MsoButtonState State { get; set; }
        public int FaceId { get; set; }
        public stdole.IPictureDisp Picture { get; set; }
        public stdole.IPictureDisp Mask { get; set; }

        public event _CommandBarButtonEvents_ClickEventHandler Click;

        /// <summary>Raises Click, as a user's click does.</summary>
        public override void Execute()
        {
            bool cancel = false;
            Click?.Invoke(this, ref cancel);
        }
    }

    public class CommandBarPopup : CommandBarControl
    {
        public CommandBarPopup(CommandBar parent, int id) : base(parent, MsoControlType.msoControlPopup, id)
        {
            CommandBar = new CommandBar(string.Empty, MsoBarPosition.msoBarPopup, false);
        }

        /// <summary>The popup's own bar, which holds its controls.</summary>
        public CommandBar CommandBar { get; }
        public CommandBarControls Controls => CommandBar.Controls;
    }

    public class CommandBarComboBox : CommandBarControl
    {
        private readonly List<string> items = new List<string>();

        public CommandBarComboBox(CommandBar parent, MsoControlType type, int id) : base(parent, type, id) { }

        public int ListCount => items.Count;
        public int ListIndex { get; set; }
        public string Text
        {
            get { return ListIndex > 0 && ListIndex <= items.Count ? items[ListIndex - 1] : string.Empty; }
            // A text that is not among the items clears the choice here, so Text then reads empty;
            // an Office edit or combo box keeps the text as written.
            set { ListIndex = items.IndexOf(value) + 1; }
        }

        /// <summary>
        /// Index is ignored, so the item always goes at the end; Office inserts it at the position
        /// given.
        /// </summary>
        public void AddItem(string Text, object Index = null) => items.Add(Text);
        public void Clear() { items.Clear(); ListIndex = 0; }
        public string get_List(int Index) => items[Index - 1];

        public event _CommandBarComboBoxEvents_ChangeEventHandler Change;

        /// <summary>Raises Change, as a user's choice does.</summary>
        public override void Execute() => Change?.Invoke(this);
    }

    /// <summary>A bar's controls.</summary>
    public class CommandBarControls : IEnumerable
    {
        private readonly List<CommandBarControl> controls = new List<CommandBarControl>();
        private readonly CommandBar owner;

        public CommandBarControls(CommandBar owner) { this.owner = owner; }

        public int Count => controls.Count;
        public CommandBarControl this[object Index]
        {
            get
            {
                if (Index is int i) return controls[i - 1];
                string name = Index as string;
                // A caption or tag that no control has gives null in this stub, unlike Office,
                // which raises an error.
                return controls.Find(c => c.Caption == name || c.Tag == name);
            }
        }

        /// <summary>Adds a control of the type given; Id 0 or missing makes a custom control; Before is 1-based.</summary>
        public CommandBarControl Add(object Type = null, object Id = null, object Parameter = null, object Before = null, object Temporary = null)
        {
            MsoControlType type = Type is MsoControlType t ? t : MsoControlType.msoControlButton;
            int id = Id is int n ? n : 0;
            CommandBarControl control;
            switch (type)
            {
                case MsoControlType.msoControlPopup: control = new CommandBarPopup(owner, id); break;
                case MsoControlType.msoControlEdit:
                case MsoControlType.msoControlDropdown:
                case MsoControlType.msoControlComboBox: control = new CommandBarComboBox(owner, type, id); break;
                default: control = new CommandBarButton(owner, id); break;
            }
            if (Parameter is string p) control.Parameter = p;
            if (Before is int b && b >= 1 && b <= controls.Count) controls.Insert(b - 1, control);
            else controls.Add(control);
            return control;
        }

        internal int IndexOf(CommandBarControl control) => controls.IndexOf(control);
        internal void Remove(CommandBarControl control) => controls.Remove(control);
        internal IEnumerable<CommandBarControl> All => controls;

        public IEnumerator GetEnumerator() => controls.GetEnumerator();
    }

    /// <summary>A menu bar or toolbar.</summary>
    public class CommandBar
    {
        public CommandBar(string name, MsoBarPosition position, bool menuBar)
        {
            Name = name;
            Position = position;
            Type = menuBar ? MsoBarType.msoBarTypeMenuBar : MsoBarType.msoBarTypeNormal;
            Controls = new CommandBarControls(this);
        }

        public string Name { get; set; }
        public string NameLocal { get => Name; set => Name = value; }
        public MsoBarType Type { get; }
        public CommandBarControls Controls { get; }
        public bool Visible { get; set; }
        public bool Enabled { get; set; } = true;
        public MsoBarPosition Position { get; set; }
        public int RowIndex { get; set; }
        public int Top { get; set; }
        public int Left { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        internal CommandBars Owner { get; set; }

        /// <summary>The first control, here or in a popup below, that matches every criterion given.</summary>
        public CommandBarControl FindControl(object Type = null, object Id = null, object Tag = null, object Visible = null, object Recursive = null)
        {
            foreach (CommandBarControl control in Controls.All)
            {
                if (Matches(control, Type, Id, Tag, Visible)) return control;
                // This stub searches the popups below on every call, whatever Recursive says;
                // Office searches them only when Recursive is true, and leaves them out by
                // default.
                if (control is CommandBarPopup popup && (Recursive == null || Recursive is bool r && r || true))
                {
                    CommandBarControl found = popup.CommandBar.FindControl(Type, Id, Tag, Visible, Recursive);
                    if (found != null) return found;
                }
            }
            return null;
        }

        internal static bool Matches(CommandBarControl control, object type, object id, object tag, object visible)
        {
            if (type is MsoControlType t && control.Type != t) return false;
            if (id is int i && i != 0 && control.Id != i) return false;
            if (tag is string s && control.Tag != s) return false;
            if (visible is bool v && v && !control.Visible) return false;
            return true;
        }

        public void Delete()
        {
            Owner?.Remove(this);
        }
    }

    /// <summary>An explorer's command bars: the menu bar (with Outlook's Tools menu) and the toolbars.</summary>
    public class CommandBars : IEnumerable
    {
        private readonly List<CommandBar> bars = new List<CommandBar>();

        /// <summary>Makes the bars with a menu bar that holds the Tools menu (id 30007), as in Outlook 2003.</summary>
        public CommandBars()
        {
            ActiveMenuBar = new CommandBar("Menu Bar", MsoBarPosition.msoBarTop, true) { Visible = true, Owner = this };
            bars.Add(ActiveMenuBar);
            CommandBarPopup tools = (CommandBarPopup)ActiveMenuBar.Controls.Add(MsoControlType.msoControlPopup, 30007);
            tools.Caption = "&Tools";
            tools.CommandBar.Name = "Tools";
        }

        public CommandBar ActiveMenuBar { get; }
        public int Count => bars.Count;
        public CommandBar this[object Index]
        {
            get
            {
                if (Index is int i) return bars[i - 1];
                string name = Index as string;
                // A name that no bar has gives null in this stub, unlike Office, which raises an
                // error.
                return bars.Find(b => b.Name == name);
            }
        }

        /// <summary>Adds a toolbar; a name already in use throws, as Office does.</summary>
        public CommandBar Add(object Name = null, object Position = null, object MenuBar = null, object Temporary = null)
        {
            string name = Name as string ?? "Custom " + (bars.Count + 1);
            if (bars.Exists(b => b.Name == name))
                throw new ArgumentException("A command bar with this name already exists: " + name);
            CommandBar bar = new CommandBar(name, Position is MsoBarPosition p ? p : MsoBarPosition.msoBarTop,
                MenuBar is bool m && m) { Owner = this };
            bars.Add(bar);
            return bar;
        }

        public CommandBarControl FindControl(object Type = null, object Id = null, object Tag = null, object Visible = null)
        {
            foreach (CommandBar bar in bars)
            {
                CommandBarControl found = bar.FindControl(Type, Id, Tag, Visible, true);
                if (found != null) return found;
            }
            return null;
        }

        public event _CommandBarsEvents_OnUpdateEventHandler OnUpdate;

        /// <summary>Raises OnUpdate, as Office does after a bar is moved, shown or hidden.</summary>
        public void RaiseOnUpdate() => OnUpdate?.Invoke();

        internal void Remove(CommandBar bar) => bars.Remove(bar);

        public IEnumerator GetEnumerator() => bars.GetEnumerator();
    }
}
