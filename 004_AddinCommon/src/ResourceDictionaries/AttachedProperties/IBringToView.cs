/*
 * Contract for a settable BringIntoViewAndSelect flag.
 */
namespace Addin.Common.ResourceDictionaries.AttachedProperties
{
	public interface IBringToView
	{
		bool BringIntoViewAndSelect { get; set; }
	}
}
