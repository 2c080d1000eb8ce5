/*
 * Provides two string rewrites driven by static lookup tables. Escape turns spaces, slashes and
 * the degree sign into percent codes and turns accented Latin letters into named HTML entities.
 * EscapeID turns space, slash, colon and dot into word markers so that a text can serve as an
 * element id.
 */
using System;
using System.Collections;

namespace nWebBox.Webserver.Html {
	public class cHtml {
		private static Hashtable esc_table = buildEscapeTable();

		private static Hashtable buildEscapeTable() {
			Hashtable ht = new Hashtable( 64 );
			ht.Add(" ", "%20");
			ht.Add("°", "%B0");
			ht.Add("/", "%2F");
			ht.Add("À","&Agrave;");
			ht.Add("Á","&Aacute;");
			ht.Add("Â","&Acirc;");
			ht.Add("Ã","&Atilde;");
			ht.Add("Ä","&Auml;");
			ht.Add("Æ","&AElig;");
			ht.Add("Ç","&Ccedil;");
			ht.Add("È","&Egrave;");
			ht.Add("É","&Eacute;");
			ht.Add("Ê","&Ecirc;");
			ht.Add("Ë","&Euml;");
			ht.Add("Ì","&Igrave;");
			ht.Add("Í","&Iacute;");
			ht.Add("Î","&Icirc;");
			ht.Add("Ï","&Iuml;");
			ht.Add("Ò","&Ograve;");
			ht.Add("Ó","&Oacute;");
			ht.Add("Ô","&Ocirc;");
			ht.Add("Õ","&Otilde;");
			ht.Add("Ö","&Ouml;");
			ht.Add("Œ","&OElig;");
			ht.Add("Ù","&Ugrave;");
			ht.Add("Ú","&Uacute;");
			ht.Add("Û","&Ucirc;");
			ht.Add("Ü","&Uuml;");
			ht.Add("Ý","&Yacute;");
			ht.Add("Ÿ","&Yuml;");
			ht.Add("à","&agrave;");
			ht.Add("á","&aacute;");
			ht.Add("â","&acirc;");
			ht.Add("ã","&atilde;");
			ht.Add("ä","&auml;");
			ht.Add("æ","&aelig;");
			ht.Add("ç","&ccedil;");
			ht.Add("è","&egrave;");
			ht.Add("é","&eacute;");
			ht.Add("ê","&ecirc;");
			ht.Add("ë","&euml;");
			ht.Add("ì","&igrave;");
			ht.Add("í","&iacute;");
			ht.Add("î","&icirc;");
			ht.Add("ï","&iuml;");
			ht.Add("ò","&ograve;");
			ht.Add("ó","&oacute;");
			ht.Add("ô","&ocirc;");
			ht.Add("õ","&otilde;");
			ht.Add("ö","&ouml;");
			ht.Add("œ","&oelig;");
			ht.Add("ù","&ugrave;");
			ht.Add("ú","&uacute;");
			ht.Add("û","&ucirc;");
			ht.Add("ü","&uuml;");
			ht.Add("ý","&yacute;");
			ht.Add("ÿ","&yuml;");
			return ht;
		}

		public static string Escape(string s) {
			// & is replaced first, so the & inside entities added by the loop is left as it is;
			// for example 5 °C becomes 5%20%B0C. A null string throws here.
			s = s.Replace("&", "%26");

			// No replacement value contains any key of the table, so the result does not depend on
			// the Hashtable's enumeration order.
			foreach ( DictionaryEntry item in esc_table )
			{
				s = s.Replace((string)item.Key, (string)item.Value);
			}
			return s;
		}


		private static Hashtable esc_id_table = buildEscapeIDTable();

		private static Hashtable buildEscapeIDTable() {
			Hashtable ht = new Hashtable( 4 );
			ht.Add(" ", "_blank_");
			ht.Add("/", "_per_");
			ht.Add(":", "_colon_");
			ht.Add(".", "_dot_");
			return ht;
		}

		/// <summary>
		/// For example, 12:30 h becomes 12_colon_30_blank_h. The markers contain none of the four
		/// keys, so the loop order does not change the result.
		/// </summary>
		public static string EscapeID(string s) {
			foreach ( DictionaryEntry item in esc_id_table )
			{
				s = s.Replace((string)item.Key, (string)item.Value);
			}
			return s;
		}
	}
}
