/*
 * Lists website kinds with localized Google labels; Undefined, value zero and the default, has
 * only a description. Outlook uses the same text in all seven languages, and Custom's seven labels
 * are all empty.
 */
using Shared.Constants;

namespace OutlookGmailSync.Core
{
    public enum WebsiteType
    {
        [Description("Type is undefined")]
        Undefined,
        [GoogleTypesPeople("Profile", "Profil", "Profil", "Профиль", "Profilo", "Perfil", "Perfil")]
        Profile,
        [GoogleTypesPeople("Blog", "Blog", "Blog", "Блог", "Blog", "Blog", "Blogue")]
        Blog,
        [GoogleTypesPeople("Home Page", "Homepage", "Page d'accueil", "Домашняя страница", "Home page", "Página principal", "Página Inicial")]
        HomePage,
        [GoogleTypesPeople("Work", "Geschäftlich", "Travail", "Рабочие контакты", "Lavoro", "Trabajo", "Trabalho")]
        Work,
        [GoogleTypesPeople("Outlook", "Outlook", "Outlook", "Outlook", "Outlook", "Outlook", "Outlook")]
        Outlook,
        [GoogleTypesPeople("", "", "", "", "", "", "")]
        Custom
    }
}
