/*
 * Specialises the relation item view model for Google-to-Outlook calendar relations. The not-found
 * checks test the relation's Google and Outlook calendars for null, and the relation type
 * parameter is "calendar". Changing the Google side goes through ChangeGoogleItemByType with the
 * Google calendar type. The constructor records the relation's Google account and the account id
 * that settings receives when the calendar is replaced.
 */
using Addin.Common.Configuration;
using Addin.Common.DialogsWPF;
using Addin.Common.ViewModels.ChooseFolder;
using DBWrapper.Interfaces;
using Shared.Constants;
using Shared.Extensions;
using System;
using Addin.Common;
using SqliteProcessing.DbObjects;
using Addin.Common.Managers;

namespace Addin.Common.ViewModels
{
	public class SyncCalendarRelationItemViewModel : SyncRelationItemViewModel
	{
		#region Private Methods

		public override string NotFoundToolTipText
		{
			get { return "google-or-outlook-calendar-not-found".Translate(); }
		}

		protected override bool LeftItemNotFound()
		{
			return ((GoogleOutlookCalendarRelation)_relation).GoogleCalendar == null;
		}

		protected override bool RightItemNotFound()
		{
			return ((GoogleOutlookCalendarRelation)_relation).OutlookCalendar == null;
		}


		protected override string GetRelationTypeParameter()
		{
			return "calendar";
		}

		protected override bool ChangeGoogleItemFunction(IRelationRecord relation, IRelationItem newItem, long googleAccountId, out string errorMesssage)
		{
			// Settings performs the swap; failure is reported through the return value and the
			// error message.
			return Addin.Common.Configuration.Settings.Instance.ChangeGoogleCalendarInRelation((GoogleOutlookCalendarRelation)_relation, (GoogleCalendar)newItem, _googleAccountId, out errorMesssage);
		}


		#endregion Private Methods

		#region Functions

		public override void ChangeGoogleItem()
		{
			ChangeGoogleItemByType(itemType: EnumItemType.GoogleCalendar);
		}


		public SyncCalendarRelationItemViewModel(GoogleOutlookCalendarRelation relation, ISyncRelationGroupViewModel account, Action modifiedAction, long googleAccountId)
			: base(relation, account, modifiedAction)
		{
			_relationGoogleAccount = relation.GoogleAccount;
			_googleAccountId = googleAccountId;
		}

		#endregion Functions
	}
}
