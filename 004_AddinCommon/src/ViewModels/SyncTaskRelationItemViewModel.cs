/*
 * Represents one row that pairs a Google tasks list with an Outlook tasks folder. The base class
 * drives the flow through these overrides: the left side is the Google list and the right side is
 * the Outlook folder. Each side counts as not found when it is null. Changing the Google side is
 * delegated to Settings, which reports failure through errorMesssage. The casts expect the
 * relation to be a GoogleOutlookTasksRelation.
 */
using System;
using DBWrapper.Interfaces;
using SqliteProcessing.DbObjects;
using Addin.Common.Configuration;
using Addin.Common.Managers;
using Shared.Extensions;
using EnumItemType = Shared.Constants.EnumItemType;
using Settings = Addin.Common.Configuration.Settings;

namespace Addin.Common.ViewModels
{
    public class SyncTaskRelationItemViewModel : SyncRelationItemViewModel
    {
        public override string NotFoundToolTipText
        {
            get { return "google-or-outlook-task-not-found".Translate(); }
        }

        protected override bool LeftItemNotFound()
        {
            return ((GoogleOutlookTasksRelation)_relation).GoogleTasksList == null;
        }

        protected override bool RightItemNotFound()
        {
            return ((GoogleOutlookTasksRelation)_relation).OutlookTasksFolder == null;
        }

        protected override string GetRelationTypeParameter()
        {
            // A fixed string the base class receives to identify task relations.
            return "task";
        }

        protected override bool ChangeGoogleItemFunction(IRelationRecord relation, IRelationItem newItem, long googleAccountId,
            out string errorMesssage)
        {
            // newItem must be a GoogleTasksList; any other item type throws InvalidCastException.
            return Settings.Instance.ChangeGoogleTasksListInRelation((GoogleOutlookTasksRelation) relation, (GoogleTasksList) newItem,
                googleAccountId, out errorMesssage);
        }

        public override void ChangeGoogleItem()
        {
            // Passes GoogleTasksList as the item type, so the base offers tasks lists to pick
            // from.
            ChangeGoogleItemByType(EnumItemType.GoogleTasksList);
        }

        public SyncTaskRelationItemViewModel(GoogleOutlookTasksRelation relation, ISyncRelationGroupViewModel account,
            Action modifiedAction, long googleAccountId)
            : base(relation, account, modifiedAction)
        {
            // Stores both the relation's own account and the separately passed account id for use
            // by the base class.
            _relationGoogleAccount = relation.GoogleAccount;
            _googleAccountId = googleAccountId;
        }
    }
}
