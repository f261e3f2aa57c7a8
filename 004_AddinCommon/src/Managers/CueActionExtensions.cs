
/*
 * Sorts CueAction values into two groups: Skip and NoGrounds count as continuing, RequestTrial and
 * Purchase count as actions, and other values match neither.
 */
namespace Addin.Common.Managers
{
    static class CueActionExtensions
    {
        public static bool isContinue(this CueAction lcueResult)
        {
            return lcueResult == CueAction.Skip || lcueResult == CueAction.NoGrounds;
        }

        public static bool isAction(this CueAction lcueResult)
        {
            return lcueResult == CueAction.RequestTrial || lcueResult == CueAction.Purchase;
        }
    }
}
