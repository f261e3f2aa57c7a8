/*
 * Lists phone number kinds and tags each one with an OutlookProperty name. Most also get a
 * GoogleRelation URI and localized labels in two attributes, GoogleTypesPeople and GoogleLable.
 * Each label attribute holds seven strings in the order English, German, French, Russian, Italian,
 * Spanish, Portuguese. Every member but Undefined carries GoogleLable, only nine carry
 * GoogleTypesPeople, and where a member has both, their texts can differ. Members take implicit
 * values from declaration order, so inserting one shifts every later value.
 */
using Shared.Constants;

namespace OutlookGmailSync.Core
{
    public enum PhoneType
    {
        /// <summary>
        /// Undefined is value zero, so an unassigned PhoneType holds it; unlike every other member,
        /// it has no label attribute.
        /// </summary>
        [Description("Number type is undefined")]
        [GoogleRelation("")]
        [OutlookProperty("")]
        Undefined,
        /// <summary>
        /// Mobile, Primary, Business, Home and Other are the only members before Pager that carry
        /// all five attributes.
        /// </summary>
        [Description("Mobile telephone number for the contact")]
        [GoogleRelation("http://schemas.google.com/g/2005#mobile")]
        [GoogleTypesPeople("Mobile", "Mobil", "Mobile", "Мобильные устройства", "Cellulare", "Móvil", "Telemóvel")]
        [GoogleLable("Mobile", "Mobil", "Mobile", "Мобильные устройства", "Cellulare", "Móvil", "Telemóvel")]
        [OutlookProperty("MobileTelephoneNumber")]
        Mobile,
        [Description("Primary telephone number for the contact")]
        [GoogleRelation("http://schemas.google.com/g/2005#main")]
        [GoogleTypesPeople("Main", "Festnetz", "Principal", "Основной", "Principale", "Principal", "Principal")]
        [GoogleLable("Main", "Festnetz", "Principal", "Основной", "Principale", "Principal", "Principal")]
        [OutlookProperty("PrimaryTelephoneNumber")]
        Primary,
        /// <summary>
        /// Business's French label is Professionnel, while the Work members of AddressTypeType and
        /// InternetCallType use Travail.
        /// </summary>
        [Description("First Business telephone number for the contact")]
        [GoogleRelation("http://schemas.google.com/g/2005#work")]
        [GoogleTypesPeople("Work", "Geschäftlich", "Professionnel", "Рабочие контакты", "Lavoro", "Trabajo", "Trabalho")]
        [GoogleLable("Work", "Geschäftlich", "Professionnel", "Рабочие контакты", "Lavoro", "Trabajo", "Trabalho")]
        [OutlookProperty("BusinessTelephoneNumber")]
        Business,
        /// <summary>
        /// Home's Spanish label here is Personal, whereas AddressTypeType and InternetCallType give
        /// Home the Spanish label Casa.
        /// </summary>
        [Description("First home telephone number for the contact")]
        [GoogleRelation("http://schemas.google.com/g/2005#home")]
        [GoogleTypesPeople("Home", "Privat", "Domicile", "Домашние контакты", "Casa", "Personal", "Casa")]
        [GoogleLable("Home", "Privat", "Domicile", "Домашние контакты", "Casa", "Personal", "Casa")]
        [OutlookProperty("HomeTelephoneNumber")]
        Home,
        /// <summary>
        /// Other's German text is Andere in GoogleTypesPeople but Sonstiges in GoogleLable, so the
        /// two attributes cannot stand in for each other on this member.
        /// </summary>
        [Description("Other telephone number for the contact")]
        [GoogleRelation("http://schemas.google.com/g/2005#other")]
        [GoogleTypesPeople("Other", "Andere", "Autre", "Другое", "Altro", "Otro", "OUTRO")]
        [GoogleLable("Other", "Sonstiges", "Autre", "Другое", "Altro", "Otro", "OUTRO")]
        [OutlookProperty("OtherTelephoneNumber")]
        Other,
        /// <summary>
        /// Business2 and Home2 have neither GoogleRelation nor GoogleTypesPeople; each GoogleLable
        /// string is the base kind's label with a trailing 2, for example Work 2 from Work.
        /// </summary>
        [Description("Second Business/Work telephone number for the contact")]
        [GoogleLable("Work 2", "Geschäftlich 2", "Professionnel 2", "Рабочие контакты 2", "Lavoro 2", "Trabajo 2", "Trabalho 2")]
        [OutlookProperty("Business2TelephoneNumber")]
        Business2,
        [Description("Second Home telephone number for the contact")]
        [GoogleLable("Home 2", "Privat 2", "Domicile 2", "Домашние контакты 2", "Casa 2", "Personal 2", "Casa 2")]
        [OutlookProperty("Home2TelephoneNumber")]
        Home2,
        /// <summary>
        /// From here to Telex, every member except Pager and the three fax kinds carries
        /// GoogleRelation and GoogleLable but no GoogleTypesPeople.
        /// </summary>
        [Description("Company main telephone number for the contact")]
        [GoogleRelation("http://schemas.google.com/g/2005#company_main")]
        [GoogleLable("Company Main", "Firma (Festnetz)", "Société (principal)", "Основной телефон компании", "Azienda (principale)", "Teléfono de la empresa", "Empresa (Principal)")]
        [OutlookProperty("CompanyMainTelephoneNumber")]
        CompanyMain,
        /// <summary>
        /// Assistant's Portuguese label is Número alternativo, not the Assistente that
        /// RealtionsType uses for its Assistant member.
        /// </summary>
        [Description("Telephone number of the person who is the assistant for the contact")]
        [GoogleRelation("http://schemas.google.com/g/2005#assistant")]
        [GoogleLable("Assistant", "Assistent", "Assistant", "Помощник", "Assistente", "Asistente", "Número alternativo")]
        [OutlookProperty("AssistantTelephoneNumber")]
        Assistant,
        [Description("Callback telephone number for the contact")]
        [GoogleRelation("http://schemas.google.com/g/2005#callback")]
        [GoogleLable("Callback", "Rückruf", "Rappel", "Обратный вызов", "Callback", "Devolución de llamada", "Retorno de chamada")]
        [OutlookProperty("CallbackTelephoneNumber")]
        Callback,
        [Description("Car telephone number for the contact")]
        [GoogleRelation("http://schemas.google.com/g/2005#car")]
        [GoogleLable("Car", "Auto", "Voiture", "Машина", "Automobile", "Coche", "Automóvel")]
        [OutlookProperty("CarTelephoneNumber")]
        Car,
        [Description("Radio telephone number for the contact")]
        [GoogleRelation("http://schemas.google.com/g/2005#radio")]
        [GoogleLable("Radio", "Funk", "Radio", "Радио", "Radio", "Radio", "Rádio")]
        [OutlookProperty("RadioTelephoneNumber")]
        Radio,
        /// <summary>
        /// Pager uses the same seven texts in GoogleTypesPeople and GoogleLable.
        /// </summary>
        [Description("Pager number for the contact")]
        [GoogleRelation("http://schemas.google.com/g/2005#pager")]
        [GoogleTypesPeople("Pager", "Pager", "Bipeur", "Пейджер", "Cercapersone", "Busca", "Pager")]
        [GoogleLable("Pager", "Pager", "Bipeur", "Пейджер", "Cercapersone", "Busca", "Pager")]
        [OutlookProperty("PagerNumber")]
        Pager,
        [Description("TTY/TDD telephone number for the contact")]
        [GoogleRelation("http://schemas.google.com/g/2005#tty_tdd")]
        [GoogleLable("TTY/TDD", "TTY/TDD", "TTY/TTD (malentendants)", "Телетайп или текстофон", "TTY/TDD", "TTY/TDD", "Dispositivo de telecomunicações para deficientes auditivos")]
        [OutlookProperty("TTYTDDTelephoneNumber")]
        TTY_TDD,
        /// <summary>
        /// WorkFax's English GoogleTypesPeople text is WorkFax without a space, while its
        /// GoogleLable is Work Fax; HomeFax splits the same way, and OtherFax keeps the space in
        /// both.
        /// </summary>
        [Description("Business Fax number for the contact")]
        [GoogleRelation("http://schemas.google.com/g/2005#work_fax")]
        [GoogleTypesPeople("WorkFax", "Fax (geschäftlich)", "Fax (professionnel)", "Рабочий факс", "Fax lavoro", "Fax del trabajo", "Faxe do Trabalho")]
        [GoogleLable("Work Fax", "Fax (geschäftlich)", "Fax (professionnel)", "Рабочий факс", "Fax lavoro", "Fax del trabajo", "Faxe do Trabalho")]
        [OutlookProperty("BusinessFaxNumber")]
        WorkFax,
        [Description("Home Fax number for the contact")]
        [GoogleRelation("http://schemas.google.com/g/2005#home_fax")]
        [GoogleTypesPeople("HomeFax", "Fax (privat)", "Fax (personnel)", "Домашний факс", "Fax casa", "Fax de casa", "Faxe de Casa")]
        [GoogleLable("Home Fax", "Fax (privat)", "Fax (personnel)", "Домашний факс", "Fax casa", "Fax de casa", "Faxe de Casa")]
        [OutlookProperty("HomeFaxNumber")]
        HomeFax,
        [Description("ISDN telephone number for the contact")]
        [GoogleRelation("http://schemas.google.com/g/2005#isdn")]
        [GoogleLable("ISDN", "ISDN", "RNIS", "ISDN", "ISDN", "RDSI", "RDIS")]
        [OutlookProperty("ISDNNumber")]
        ISDN,
        [Description("Other Fax number for the contact")]
        [GoogleRelation("http://schemas.google.com/g/2005#other_fax")]
        [GoogleTypesPeople("Other Fax", "Weitere Faxnummer", "Fax (autre)", "Дополнительный факс", "Altro fax", "Otro fax", "Outro Faxe")]
        [GoogleLable("Other Fax", "Weitere Faxnummer", "Fax (autre)", "Дополнительный факс", "Altro fax", "Otro fax", "Outro Faxe")]
        [OutlookProperty("OtherFaxNumber")]
        OtherFax,
        /// <summary>
        /// Telex is last, so adding a member after it leaves every existing value unchanged.
        /// </summary>
        [Description("Telex telephone number for the contact")]
        [GoogleRelation("http://schemas.google.com/g/2005#telex")]
        [GoogleLable("Telex", "Telex", "Télex", "Телекс", "Telex", "Télex", "Telex")]
        [OutlookProperty("TelexNumber")]
        Telex
    }
}
