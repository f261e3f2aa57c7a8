/*
 * Template indices numbered from zero in declaration order, with Root as 0.
 */
namespace Addin.Common.ViewModels
{
    public enum TemplateIndex
    {
        Root,
        Calendar,
        Contact,
        GoogleCalendar,
        OutlookCalendar,
        Task,
        GoogleAccount
    }
}
