/*
 * Selects the ComboBox item that matches a given object, using a rule looked up by the object's
 * type and the type of the combo's first item. The rule names a property to read on the object and
 * one to read on each item, and the first item whose value compares equal becomes SelectedItem.
 */
namespace Addin.Common.Core {
  using System;
  using System.Windows;
  using System.Windows.Controls;
  using global::Shared.Extensions;
  using System.Collections.Generic;

  public static class ControlsExtensions {
    /// <summary>
    /// The outer key is the parameter's type and the inner key is the list item type; Item1 names
    /// the property read from the parameter and Item2 the property read from each item.
    /// </summary>
    private static readonly Dictionary<Type, Dictionary<Type, Tuple<String, String>>> preselectComboTypesMap = new Dictionary<Type, Dictionary<Type, Tuple<String, String>>> {
      { typeof(SqliteProcessing.DbObjects.GoogleAccount), new Dictionary<Type, Tuple<String, String>> {
        { typeof(SqliteProcessing.DbObjects.GoogleCalendar), Tuple.Create("UserName" , "Name") } } },
      { typeof(SqliteProcessing.DbObjects.OutlookCalendar), new Dictionary<Type, Tuple<String, String>> {
        { typeof(SqliteProcessing.DbObjects.OutlookCalendar), Tuple.Create("OutlookCalendarIdString", "OutlookCalendarIdString") } } }
    };

    public static void PreselectValue(this ComboBox combo, Object parameterItem) {
      if (parameterItem != null && combo.Items.Count > 0) {
        Type parameterType = parameterItem.GetType();
        // Only the first item's type picks the rule, so every item is read with the same property
        // name.
        Type listItemType = combo.Items[0].GetType();

        Tuple<String, String> typeParams = preselectComboTypesMap.TryGetValueOrDefault(parameterType)
          .SafeGet(x => x.TryGetValueOrDefault(listItemType));

        // With no rule for this pair of types, the selection is left unchanged, as it is for a
        // null parameter or an empty combo.
        if (typeParams == null)
          return;

        String parameterValue = parameterItem.GetValueByName<String>(typeParams.Item1);

        // Since we do not have collection of specified type, check reference type.
        foreach (Object dataItem in combo.Items) {
          if (Utility.Compare(dataItem.GetValueByName<String>(typeParams.Item2), parameterValue)) {
            combo.SelectedItem = dataItem;
            break;
          }
        }
      }
    }
  }
}
