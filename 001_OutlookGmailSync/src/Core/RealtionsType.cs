/*
 * Lists the kinds of relationship between a contact and another person, each tagged with seven
 * localized Google labels in the same language order as the other enums here. With no Undefined
 * member, the default value zero is Spouse. Localized texts need not be unique: in French, Partner
 * and DomesticPartner share the label Partenaire.
 */
using Shared.Constants;

namespace OutlookGmailSync.Core
{
    public enum RealtionsType
    {
        [GoogleTypesPeople("Spouse", "Ehepartner", "Conjoint", "Супруг(а)", "Coniuge", "Cónyuge", "Cônjuge")]
        Spouse,
        [GoogleTypesPeople("Child", "Kind", "Enfant", "Ребенок", "Figlio", "Hijo/a", "Filho(a)")]
        Child,
        [GoogleTypesPeople("Mother", "Mutter", "Mère", "Мать", "Madre", "Madre", "Mãe")]
        Mother,
        [GoogleTypesPeople("Father", "Vater", "Père", "Отец", "Padre", "Padre", "Pai")]
        Father,
        [GoogleTypesPeople("Parent", "Elternteil", "Parent", "Родитель", "Genitore", "Padre, madre o tutor", "Pai/mãe")]
        Parent,
        [GoogleTypesPeople("Brother", "Bruder", "Frère", "Брат", "Fratello", "Hermano", "Irmão")]
        Brother,
        [GoogleTypesPeople("Sister", "Schwester", "Sœur", "Сестра", "Sorella", "Hermana", "Irmã")]
        Sister,
        [GoogleTypesPeople("Friend", "Freund", "Ami", "Друг", "Amico", "Amigo", "Amigo")]
        Friend,
        [GoogleTypesPeople("Relative", "Verwandter", "Proche", "Член семьи", "Parente", "Pariente", "Familiar")]
        Relative,
        /// <summary>
        /// Manager's German label is Administrator and its Spanish and Portuguese label is
        /// Administrador, so these texts differ from the English one.
        /// </summary>
        [GoogleTypesPeople("Manager", "Administrator", "Responsable", "Администратор", "Superiore", "Administrador", "Administrador")]
        Manager,
        [GoogleTypesPeople("Assistant", "Assistent", "Assistant", "Помощник", "Assistente", "Asistente", "Assistente")]
        Assistant,
        [GoogleTypesPeople("Reference", "Weitergeleitet von", "Référence", "Автор приглашения", "Referenze", "Referencia", "Referência")]
        Reference,
        [GoogleTypesPeople("Partner", "Partner", "Partenaire", "Партнер", "Socio", "Partner", "Sócio(a)")]
        Partner,
        /// <summary>
        /// DomesticPartner's English label is written with a space, Domestic Partner, unlike the
        /// member name.
        /// </summary>
        [GoogleTypesPeople("Domestic Partner", "Inländischer Partner", "Partenaire", "Сожитель", "Convivente", "Pareja", "Companheiro(a)")]
        DomesticPartner
    }
}
