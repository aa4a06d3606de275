/*
 * Carries the reporter's e-mail, name and language into a report: GetJsonInfos writes them as four
 * string entries into the given JSON object.
 */
namespace DradeRia.AutoBug
{
    /// <summary>
    /// Who sends a report: the part of the JSON report that describes the user.
    /// </summary>
    internal class UserData
    {
        private readonly string _email;
        private readonly string _userName;
        private readonly AbFlexTrans.LanguageInfo _language;

        public UserData(string email, string userName, AbFlexTrans.LanguageInfo language)
        {
            _email = email ?? "";
            _userName = userName ?? "";
            _language = language;
        }

        public void GetJsonInfos(Jayrock.Json.JsonObject jobj)
        {
            // A null e-mail, name or language is written as an empty string, so all four keys are
            // always present.
            jobj.Put("email", _email);
            jobj.Put("userName", _userName);
            jobj.Put("language", _language == null ? "" : _language.LanguageName);
            jobj.Put("languageCulture", _language == null ? "" : _language.LanguageCultureName);
        }
    }
}
