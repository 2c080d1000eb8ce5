/*
 * Contract for key-based text lookup with an optional fallback, plus a reload notification.
 */
using System;

namespace RENMENO.Globalization
{
    public interface ITranslation
    {
        string Translate(String metaKey);
        string Translate(String metaKey, String defaultText);

        event CultureChangedEventCallbackHandler OnCultureChanged;
    }
}
