/*
 * Carries the relation item view model that was just added to event handlers.
 */
using System;

namespace Addin.Common.ViewModels
{
	public class RelationAddedEventArgs : EventArgs
	{
		public SyncRelationItemViewModel SyncRelationItemViewModel { get; set; }
	}
}
