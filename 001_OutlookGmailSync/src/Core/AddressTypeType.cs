/*
 * Names the kinds of postal address; each member but Undefined carries seven localized Google
 * labels. Undefined is value zero, the default, and has only a description.
 */
using Shared.Constants;

namespace OutlookGmailSync.Core
{
    public enum AddressTypeType
    {
        [Description("Address type is undefined")]
        Undefined,
        [GoogleTypesPeople("Home", "Privat", "Domicile", "Домашние контакты", "Casa", "Casa", "Casa")]
        Home,
        [GoogleTypesPeople("Work", "Geschäftlich", "Travail", "Рабочие контакты", "Lavoro", "Trabajo", "Trabalho")]
        Work,
        [GoogleTypesPeople("Other", "Andere", "Autre", "Другое", "Altro", "Otro", "Outro")]
        Other
    }
}
