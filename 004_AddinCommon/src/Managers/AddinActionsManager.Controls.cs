using System;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.Office.Core;

namespace Addin.Common.Managers
{
	/// <summary>
	/// The two helpers that every Setup* method of AddinActionsManager goes through: they wire one
	/// command or one on/off setting to whichever control shows it, a VSTO ribbon button or check box,
	/// an Outlook 2003 command-bar button (MenuToolBar), a WinForms control or a WPF control.
	/// </summary>
	public partial class AddinActionsManager
	{
		/// <summary>
		/// Face ids of a command-bar button that stands for a check box: 7623 is shown when the setting
		/// is on, 7621 when it is off (IsCheckBoxChecked reads them back).
		/// </summary>
		private const int FaceIdChecked = 7623;
		private const int FaceIdUnchecked = 7621;

		/// <summary>
		/// Runs action when the control is clicked. A ribbon control's handler is kept in
		/// edRibbonHandlers under the control's name, and a second setup of the same control replaces
		/// it, so the ribbon never runs one command twice. Other controls get one handler per call.
		/// Unknown control types are left alone.
		/// </summary>
		public void SetupButton<T>(T control, Action action)
		{
			if (control == null || action == null)
				return;

			object button = control;
			if (button is Microsoft.Office.Tools.Ribbon.RibbonButton)
			{
				var ribbonButton = button as Microsoft.Office.Tools.Ribbon.RibbonButton;
				RibbonControlEventHandler handler = delegate (object s, RibbonControlEventArgs e) { action(); };
				ReplaceRibbonHandler(ribbonButton, handler,
					old => ribbonButton.Click -= old, added => ribbonButton.Click += added);
				return;
			}

			if (button is CommandBarButton)
			{
				(button as CommandBarButton).Click += delegate (CommandBarButton Ctrl, ref bool CancelDefault)
				{
					action();
				};
				return;
			}

			if (button is System.Windows.Controls.Primitives.ButtonBase)
			{
				(button as System.Windows.Controls.Primitives.ButtonBase).Click += (s, e) => action();
				return;
			}

			if (button is System.Windows.Forms.ToolStripItem)
			{
				(button as System.Windows.Forms.ToolStripItem).Click += (s, e) => action();
				return;
			}

			if (button is System.Windows.Forms.Control)
			{
				(button as System.Windows.Forms.Control).Click += (s, e) => action();
				return;
			}
		}

		/// <summary>
		/// Shows checkConditionFunc on the control and, unless fUpdateOnly is set, runs
		/// changeValueAction with the control each time the user changes it. The state is shown before
		/// the handler is attached, so showing it never runs the action. A command-bar button shows the
		/// state by its face and its pressed look; after a click its face follows the new state, which
		/// IsCheckBoxChecked read from the old face. With fUpdateOnly only the shown state changes, as
		/// UpdateMsoCommandItems does after a setting changes elsewhere.
		/// </summary>
		public void SetupCheckBox<T>(T control, Action<object> changeValueAction, bool checkConditionFunc, bool fUpdateOnly = false)
		{
			if (control == null)
				return;

			object checkBox = control;
			bool fAttach = !fUpdateOnly && changeValueAction != null;

			if (checkBox is RibbonCheckBox)
			{
				var ribbonCheckBox = checkBox as RibbonCheckBox;
				ribbonCheckBox.Checked = checkConditionFunc;
				if (fAttach)
				{
					RibbonControlEventHandler handler = delegate (object s, RibbonControlEventArgs e) { changeValueAction(s); };
					ReplaceRibbonHandler(ribbonCheckBox, handler,
						old => ribbonCheckBox.Click -= old, added => ribbonCheckBox.Click += added);
				}
				return;
			}

			if (checkBox is CommandBarButton)
			{
				var commandBarButton = checkBox as CommandBarButton;
				SetCommandBarButtonChecked(commandBarButton, checkConditionFunc);
				if (fAttach)
				{
					commandBarButton.Click += delegate (CommandBarButton Ctrl, ref bool CancelDefault)
					{
						bool fNewState = IsCheckBoxChecked(Ctrl);
						changeValueAction(Ctrl);
						SetCommandBarButtonChecked(Ctrl, fNewState);
					};
				}
				return;
			}

			if (checkBox is System.Windows.Forms.CheckBox)
			{
				var winFormsCheckBox = checkBox as System.Windows.Forms.CheckBox;
				winFormsCheckBox.Checked = checkConditionFunc;
				if (fAttach)
					winFormsCheckBox.CheckedChanged += (s, e) => changeValueAction(s);
				return;
			}

			if (checkBox is System.Windows.Controls.CheckBox)
			{
				// Click, not Checked/Unchecked: only the user's change runs the action, so an update
				// made here or by the view model does not write the setting back again.
				var wpfCheckBox = checkBox as System.Windows.Controls.CheckBox;
				wpfCheckBox.IsChecked = checkConditionFunc;
				if (fAttach)
					wpfCheckBox.Click += (s, e) => changeValueAction(s);
				return;
			}
		}

		private static void SetCommandBarButtonChecked(CommandBarButton button, bool fChecked)
		{
			button.FaceId = fChecked ? FaceIdChecked : FaceIdUnchecked;
			button.State = fChecked ? MsoButtonState.msoButtonDown : MsoButtonState.msoButtonUp;
		}

		/// <summary>
		/// Keeps one handler per ribbon control name: the one stored before is detached, the new one
		/// attached and stored. A control without a name is keyed by its type and hash code.
		/// </summary>
		private static void ReplaceRibbonHandler(RibbonControl control, RibbonControlEventHandler handler,
			Action<RibbonControlEventHandler> detach, Action<RibbonControlEventHandler> attach)
		{
			string key = string.IsNullOrEmpty(control.Name)
				? string.Format("{0}#{1}", control.GetType().Name, control.GetHashCode())
				: control.Name;

			lock (mHandlersAccessLockObject)
			{
				if (edRibbonHandlers == null)
					edRibbonHandlers = new System.Collections.Generic.Dictionary<string, RibbonControlEventHandler>();

				RibbonControlEventHandler old;
				if (edRibbonHandlers.TryGetValue(key, out old))
					detach(old);
				edRibbonHandlers[key] = handler;
				attach(handler);
			}
		}
	}
}
