using nWebBox;
//Namespace not always needed, but remember that Search and replace won't modify them!
namespace nWebExchange
{
    /// <summary>
    /// Thin wrappers that forward a text key to MainClass.International and return its translation.
    /// </summary>
    public class Translation
    {

        internal static string TValue(string meta)
        {
            return MainClass.International.TranslateWebInterfaceItem(meta);
        }

        internal static string TLowLevelMsg(string meta)
        {
            return MainClass.International.TranslateLowLevelMsg(meta);
        }

        /// <summary>
        /// Translates the help message
        /// </summary>
        /// <param name="meta">Message as Key</param>
        /// <param name="shortText">Short-message</param>
        /// <param name="longText">Explaination</param>
        internal static void THelpMsg(string meta, ref string shortText, ref string longText)
        {
            // The translated texts come back through the two ref parameters rather than a return
            // value.
            MainClass.International.TranslateHelpMsg(meta,ref shortText, ref longText);
        }
        internal static string TLowLevelMsg(PlantControl.msg msg)
        {
            // The enum is translated through its member name, so renaming a msg member changes its
            // translation key.
            return MainClass.International.TranslateLowLevelMsg(msg.ToString());
        }



        internal static string TEventMsg(string code, string meta)
        {

            return MainClass.International.TranslateEventMsg(code, meta);
        }

        internal static string TEventMsgArg(string meta)
        {
            return MainClass.International.TranslateEventMsgArg(meta);
        }

        internal static string TChannelName(string meta)
        {

            return MainClass.International.TranslateChannelName(meta);
        }

        internal static string TChannelUnit(string meta)
        {
            // Units are returned as they are and are never translated.
            return meta;
        }

        internal static string TChannelStati(string meta)
        {
            return MainClass.International.TranslateChannelState(meta);
        }

        internal static string TWebPageText(string meta)
        {
            return MainClass.International.TranslateWebPageText(meta);
        }

    }
}
