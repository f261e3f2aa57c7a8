/*
 * Shows log events in a read-only list. The events arrive grouped by a numeric id: groups are
 * listed in ascending id order, each group's entries by timestamp, with a blank row between
 * groups. After loading, the column widths are fitted, the list scrolls to the newest row, and
 * widening the window can widen the description column. Ctrl+C copies the selected descriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Shared.Extensions;

namespace Addin.Common.DialogsWPF {
	/// <summary>
	/// One display row: a short date-and-time string and the message text, both left empty for
	/// separator rows.
	/// </summary>
	public class LogItemDisplay {
		public string TimeStamp { get; set; }
		public string Desc { get; set; }
	}
	/// <summary>
	/// Interaction logic for EventsDialogWpf.xaml
	/// </summary>
	public partial class EventsDialogWpf : WPFControls.Templates.MultiLangCustomWindow {

		public EventsDialogWpf(System.Collections.Generic.Dictionary<long, System.Collections.Generic.List<SqliteProcessing.DbObjects.LogEvent>> events) {
			InitializeComponent();
			SecondColunm.Width = 390;

			Title = Shared.Constants.ProductInfo.DialogCaption + "Events log".Translate();

			// i counts groups so the separator is skipped after the last one: with three groups,
			// blank rows follow only groups 1 and 2.
			int i = 1;
			foreach (var eventId in events.Keys.OrderBy(x => x)) {
				foreach (
					var item in
						events[eventId].OrderBy(x => x.Timestamp)
									   .Select(
											x =>
											new LogItemDisplay {
												TimeStamp = string.Format("{0} {1}", x.Timestamp.ToShortDateString(), x.Timestamp.ToShortTimeString()),
												Desc = x.Message
											})) {
					EventsListView.Items.Add(item);
				}

				if (i != events.Count) {
					EventsListView.Items.Add(new LogItemDisplay { TimeStamp = string.Empty, Desc = string.Empty });
				}

				i++;
			}

			Loaded += (s, e) => {
					  // Column 0 gets 125 and column 1 the rest of the list width minus 150, e.g.
					  // 600 leaves 450.
					  if ((EventsListView.View as GridView).Columns.Count > 1) {
						  (EventsListView.View as GridView).Columns[0].Width = 125;
						  (EventsListView.View as GridView).Columns[1].Width = EventsListView.ActualWidth - 150;
					  }

					  if (EventsListView.Items.Count > 0) {
						  EventsListView.ScrollIntoView(EventsListView.Items[EventsListView.Items.Count - 1]);
					  }
				  };

			Height = 0.7 * SystemParameters.WorkArea.Height;

			// A zero previous width is the first layout pass and is ignored. Shrinking never
			// narrows the column. Growing adds the whole delta only while both widths plus the 50
			// margin fit: with 125 and 390, a resize from 600 to 700 passes (565 < 700), so the
			// column becomes 490.
			SizeChanged += (s2, e2) => {
				if (e2.PreviousSize.Width > 0 && e2.PreviousSize.Width != e2.NewSize.Width) {
					var margin = 50;
					var delta = e2.NewSize.Width - e2.PreviousSize.Width;
					if (delta > 0 && FirstColumn.Width + SecondColunm.Width + margin < e2.NewSize.Width) {
						SecondColunm.Width += delta;
					}
				}
			};

			EventsListView.KeyUp += EventsListView_KeyUp;
		}

		private void EventsListView_KeyUp(object sender, KeyEventArgs e) {
			if (sender != EventsListView) {
				return;
			}

			if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.C) {
				CopySelectedValuesToClipboard();
			}
		}

		/// <summary>
		/// Only Desc is copied, one line per selected row, so timestamps are dropped and selected
		/// separator rows add empty lines.
		/// </summary>
		private void CopySelectedValuesToClipboard() {
			var builder = new StringBuilder();

			foreach (var obj in EventsListView.SelectedItems) {
				if (obj is LogItemDisplay) {
					builder.AppendLine((obj as LogItemDisplay).Desc);
				}
			}

			Clipboard.SetText(builder.ToString());
		}
	}
}
