/*
 * Exposes the localized no-script notice text shared by web pages.
 */
namespace nWebBox.Webserver
{
    public class Common
    {
        public static string NoScriptInfo
        {
            get { return Culture.cLanguage.t("NoScriptInfo"); }
        }
    }
}
