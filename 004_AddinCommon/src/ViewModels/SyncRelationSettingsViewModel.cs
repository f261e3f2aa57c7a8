/*
 * Exposes the settings of one contact relation as bindable properties. The constructor copies each
 * flag from the relation into a backing field. Each setter writes the new value to both the field
 * and the relation inside DoSafe and raises a change notification, so edits land on the relation
 * object itself. Some settings depend on each other: turning group sync off also turns group
 * cleaning off, and group cleaning reads as off when unlicensed. Enabling the phone-type bypass
 * requires confirmation in a dialog.
 */
using System.Runtime.CompilerServices;
using Addin.Common.Configuration;
using Addin.Common.Managers;
using System.Runtime.ExceptionServices;
using Shared.Constants;
using SqliteProcessing.DbObjects;
using System.Windows;
using DBWrapper.Interfaces;
using Shared.Extensions;
using DBWrapper;
using System.Windows.Threading;
using Addin.Common;

namespace Addin.Common.ViewModels
{
	public class SyncRelationSettingsViewModel : ViewModelBase
	{
		/// <summary>
		/// The relation being edited; every setter writes to it directly.
		/// </summary>
		GoogleOutlookContactRelation _googleOutlookContactRelation;

		#region Private Properties

		private bool _isPictureSync;
		private bool _isBirthdaysSync;
		private bool _isGroupSync;
		private bool _isGroupCleaning;
		private bool _isMyContactsOnly;
		private bool _isEmailFilter;
		private bool _isPhoneFilter;
		private bool _bypassPhoneType;
		#endregion Private Properties

		#region Properties

		#region Functions

		public bool IsPictureSync
		{
			get { return _isPictureSync; }
			set
			{
				DoSafe(()=>{
				_isPictureSync = _googleOutlookContactRelation.IsPictureSync = value;

				NotifyProperty("IsPictureSync");
				});
			}
		}


		/// <summary>
		/// This property is the negation of IsBirthdaysSync. Setting it to true stores false on the
		/// relation, and the getter negates the field back.
		/// </summary>
		public bool IsNotSyncBirthdayAndAnniversary
		{
			get { return !_isBirthdaysSync; }
			set
			{
				DoSafe(()=>{
				_isBirthdaysSync = _googleOutlookContactRelation.IsBirthdaysSync = !value;

				NotifyProperty("IsNotSyncBirthdayAndAnniversary");
				});
			}
		}


		public bool IsGroupSync
		{
			get { return _isGroupSync; }
			set
			{
				DoSafe(()=>{
				_isGroupSync = _googleOutlookContactRelation.IsGroupSync = value;
				
				// Going through the IsGroupCleaning setter also updates the relation and notifies.
				// For example, unticking group sync while cleaning is on leaves both flags false.
				if (!_isGroupSync)
				{ 
					//Turn off group cleaning
					IsGroupCleaning = false;
				}

				NotifyProperty("IsGroupSync");
				// GroupsChkboxEnabled depends on IsGroupSync, so it is re-notified here.
				NotifyProperty("GroupsChkboxEnabled");
				});
			}
		}

		public bool IsGroupCleaning
		{
			get {
				// The getter has a side effect: when unlicensed, a stored true is cleared in both
				// the field and the relation on read, without a change notification.
				if (_isGroupCleaning && !Addin.Common.Configuration.Settings.Instance.IsLicensed)
					_isGroupCleaning = _googleOutlookContactRelation.IsGroupCleaning = false;

				return _isGroupCleaning; 
			}
			set
			{

				DoSafe(()=>{
				_isGroupCleaning = _googleOutlookContactRelation.IsGroupCleaning = value;

				NotifyProperty("IsGroupCleaning");
				});
			}
		}



		public bool DeleteGoogleContactWhenRemovingFromGroup
		{
			get
			{
				// No backing field: reads and writes go straight to the relation.
				return _googleOutlookContactRelation.DeleteGoogleContactWhenRemovingFromGroup;
			}
			set
			{
				DoSafe(() =>
				{
					_googleOutlookContactRelation.DeleteGoogleContactWhenRemovingFromGroup = value;
					NotifyProperty("DeleteGoogleContactWhenRemovingFromGroup");
				});
			}
		}


		/// <summary>
		/// Set once in the constructor and true unless the merge direction is Google.
		/// </summary>
		public bool IsDeleteGoogleContactEnabled { get; set; }


		public bool IsMyContactsOnly
		{
			get { return _isMyContactsOnly; }
			set
			{
				DoSafe(() =>
				{
					// Stored on the relation as SyncOnlyGoogleMyContacts.
					_isMyContactsOnly = _googleOutlookContactRelation.SyncOnlyGoogleMyContacts = value;

					NotifyProperty("SyncOnlyGoogleMyContacts");
				});
			}
		}



		public bool IsEmailFilter
		{
			get { return _isEmailFilter; }
			set
			{
				DoSafe(()=>{
				_isEmailFilter = _googleOutlookContactRelation.IsEmailFilter = value;

				NotifyProperty("IsEmailFilter");
				});
			}
		}

		public bool IsPhoneFilter
		{
			get { return _isPhoneFilter; }
			set
			{
				DoSafe(()=>{
				_isPhoneFilter = _googleOutlookContactRelation.IsPhoneFilter = value;

				NotifyProperty("IsPhoneFilter");
				});
			}
		}


		public bool BypassPhoneType
		{
			get
			{
				return _bypassPhoneType;
			}
			set
			{
				DoSafe(()=>{
				// Only turning the option on needs confirmation. A dialog result other than true
				// turns value into false, so the stored setting stays off.
				if (value)
				{
					var dlg = new Addin.Common.DialogsWPF.YesNoDialog(
						"confirmation".Translate(),
						"bypass-phone-type-confirmation".Translate(), additionalInfo: "",
						hyperlink: ProductInfo.uriHelpFAQ_BypassPhone, hyperlinkText: "more-details-faq".Translate());
					dlg.ShowDontShowAgainCheckbox(false);

					var result = dlg.ShowDialog();
					value = result == true;
				}

				//Save
				_bypassPhoneType = _googleOutlookContactRelation.BypassPhoneType = value;

				NotifyProperty("BypassPhoneType");
				});
			}
		}


		public bool IsLicensed
		{
			get
			{
				return Addin.Common.Configuration.Settings.Instance.IsLicensed;
			}
		}


		public bool GroupsChkboxEnabled
		{
			get
			{
				// Requires both group sync and a license.
				return IsGroupSync && IsLicensed;
			}
		}

		public bool IsConflictResolutionAllowed
		{
			get
			{
				// Conflict resolution applies only when the merge direction is Both.
				return this._googleOutlookContactRelation.MergeDirection == CalendarSyncSource.Both;
			}
		}

		public bool IsSyncToGoogleGroup
		{
			get
			{
				// True when the relation targets a specific Google group.
				return (this._googleOutlookContactRelation.GoogleGroup != null);
			}
		}

		#endregion

		#endregion Properties

		public SyncRelationSettingsViewModel(GoogleOutlookContactRelation googleOutlookContactRelation)
		{
			this._googleOutlookContactRelation = googleOutlookContactRelation;
			_isPictureSync = googleOutlookContactRelation.IsPictureSync;
			_isBirthdaysSync = googleOutlookContactRelation.IsBirthdaysSync;
			_isGroupSync = googleOutlookContactRelation.IsGroupSync;
			_isGroupCleaning = googleOutlookContactRelation.IsGroupCleaning;
			_isEmailFilter = googleOutlookContactRelation.IsEmailFilter;
			_isPhoneFilter = googleOutlookContactRelation.IsPhoneFilter;
			_bypassPhoneType = googleOutlookContactRelation.BypassPhoneType;
			_isMyContactsOnly = googleOutlookContactRelation.SyncOnlyGoogleMyContacts;
			// Computed once from the merge direction at construction and not recalculated later.
			this.IsDeleteGoogleContactEnabled = (googleOutlookContactRelation.MergeDirection != CalendarSyncSource.Google);
		}
	}
}
