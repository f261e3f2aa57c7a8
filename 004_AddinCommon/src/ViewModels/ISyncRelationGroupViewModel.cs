/*
 * Contract for a titled group with an Id, an editable SyncRelationItemViewModel collection and
 * AddRelation.
 */
using System.Collections.ObjectModel;

namespace Addin.Common.ViewModels
{
	public interface ISyncRelationGroupViewModel
	{
		long Id { get; set; }
		string Title { get; set; }
		ObservableCollection<SyncRelationItemViewModel> AccountItems { get; set; }
		void AddRelation();
	}
}
