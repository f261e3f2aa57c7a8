/*
 * Names Home, Work and Other with localized Google labels; with no Undefined member, the default
 * value zero is Home.
 */
using Shared.Constants;

namespace OutlookGmailSync.Core
{
    public enum InternetCallType
    {
        [GoogleTypesPeople("Home", "Privat", "Domicile", "Домашние контакты", "Casa", "Casa", "Casa")]
        Home,
        [GoogleTypesPeople("Work", "Geschäftlich", "Travail", "Рабочие контакты", "Lavoro", "Trabajo", "Trabalho")]
        Work,
        [GoogleTypesPeople("Other", "Andere", "Autre", "Другое", "Altro", "Otro", "Outro")]
        Other
    }
}
