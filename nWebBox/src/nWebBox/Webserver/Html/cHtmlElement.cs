/*
 * Provides a small HTML writer. cHtmlElement keeps a tag's attributes in a Hashtable and its inner
 * markup in a StringBuilder, and BuildHtmlString wraps that content in an opening tag with
 * attributes and a closing tag followed by CRLF. Subclasses supply the tag name and the content,
 * usually by passing a content string that BuildHtmlString appends to the builder before
 * rendering. A list renders each item's HTML as its own content, and a fieldset places its legend
 * before its text.
 */
using System;
using System.Text;
using System.Collections;

using nWebBox.Webserver.Culture;

namespace nWebBox.Webserver.Html {

	public abstract class cHtmlElement {
		public const char TagOpener = '<';
		public const string EndTagOpener = "</";
		public const char TagCloser = '>';

		public const string CrLf = "\r\n";

		private int indentSize = 2;
		private int indentLevel;	// Anzahl der einzurückenden Ebenen

		protected Hashtable Attributes;	// Eigenschaften des Tags
		/// <summary>
		/// Inner markup written between the opening and closing tag. Subclasses append to it before
		/// calling BuildHtmlString, and Clear empties it.
		/// </summary>
		protected StringBuilder sbContentBuilder;

		public cHtmlElement() {
			Attributes = new Hashtable( 20 );
			sbContentBuilder = new StringBuilder( 256 );
		}

		#region Eigenschaften
		public int IndentSize {
			get {
				return indentSize;
			}
			set {
				indentSize = value;
			}
		}


		public int IndentLevel {
			get {
				return indentLevel;
			}
			set {
				indentLevel = value;
			}
		}

		public string Class {
			get {
				return (string)Attributes["class"];
			}
			set {
				Attributes["class"] = value;
			}
		}

		public string ID {
			get {
				return (string)Attributes["id"];
			}
			set {
				// IDs are passed through cHtml.EscapeID, so setting Temp 1 stores Temp_blank_1; a
				// null value throws there.
				Attributes["id"] = cHtml.EscapeID(value);
			}
		}

		public string Name {
			get {
				return (string)Attributes["name"];
			}
			set {
				Attributes["name"] = value;
			}
		}

		public string Title {
			get {
				return (string)Attributes["title"];
			}
			set {
				Attributes["title"] = value;
			}
		}

		public string Style {
			get {
				return (string)Attributes["style"];
			}
			set {
				Attributes["style"] = value;
			}
		}

		/// <summary>
		/// The base element ignores ColSpan and reports null; subclasses can override it to carry a
		/// colspan.
		/// </summary>
		public virtual string ColSpan {
			get {return null;}
			set {}
		}

		public string OnChange {
			get {
				return (string)Attributes["onchange"];
			}
			set {
				Attributes["onchange"] = value;
			}
		}

		public string OnLoad {
			get {
				return (string)Attributes["onload"];
			}
			set {
				Attributes["onload"] = value;
			}
		}

		public string OnClick {
			get {
				return (string)Attributes["onclick"];
			}
			set {
				Attributes["onclick"] = value;
			}
		}

		public string OnDblClick {
			get {
				return (string)Attributes["ondblclick"];
			}
			set {
				Attributes["ondblclick"] = value;
			}
		}

		public string OnMouseDown {
			get {
				return (string)Attributes["onmousedown"];
			}
			set {
				Attributes["onmousedown"] = value;
			}
		}

		public string OnMouseUp {
			get {
				return (string)Attributes["onmouseup"];
			}
			set {
				Attributes["onmouseup"] = value;
			}
		}

		public string OnMouseOver {
			get {
				return (string)Attributes["onmouseover"];
			}
			set {
				Attributes["onmouseover"] = value;
			}
		}

		public string OnMouseMove {
			get {
				return (string)Attributes["onmousemove"];
			}
			set {
				Attributes["onmousemove"] = value;
			}
		}

		public string OnMouseOut {
			get {
				return (string)Attributes["onmouseout"];
			}
			set {
				Attributes["onmouseout"] = value;
			}
		}

		public string OnKeyPress {
			get {
				return (string)Attributes["onkeypress"];
			}
			set {
				Attributes["onkeypress"] = value;
			}
		}

		public string OnKeyDown {
			get {
				return (string)Attributes["onkeydown"];
			}
			set {
				Attributes["onkeydown"] = value;
			}
		}

		public string OnKeyUp {
			get {
				return (string)Attributes["onkeyup"];
			}
			set {
				Attributes["onkeyup"] = value;
			}
		}

		public string OnFocus {
			get {
				return (string)Attributes["onfocus"];
			}
			set {
				Attributes["onfocus"] = value;
			}
		}

		public string OnBlur {
			get {
				return (string)Attributes["onblur"];
			}
			set {
				Attributes["onblur"] = value;
			}
		}
		#endregion


		// Rückt einen String ein. Der Einrückungslevel wird aus :
		// IndentSize * IndentLevel
		public void Indent( StringBuilder sb ) {
			// With the default size of 2 and a level of 3, six spaces are written; level 0, which
			// is the default, writes none.
			for( int i =0; i < indentSize * indentLevel; i++ )
				sb.Append(" ");
		}


		// Um Elemente in eine Form hinzufügen zu können
		public virtual cHtmlElement Add( cHtmlElement element) {
			// Elements that cannot hold children keep this default, which returns null instead of
			// an element.
			return null;
		}

		/// <summary>
		/// Removes every attribute, including id and class, as well as the content; subclasses
		/// extend this to reset their own fields.
		/// </summary>
		public virtual void Clear() {
			Attributes.Clear();
			sbContentBuilder.Remove(0, sbContentBuilder.Length);
		}

		// Hängt die gesetzten Attributen des Tags an den übergeben StringBuilder
		private void AppendAttributes( ref StringBuilder sb ) {
			foreach( DictionaryEntry de in Attributes ) {
				// Attributes whose value is an empty string are left out. A null value passes this
				// test and is written as an empty attribute, such as class="".
				if(de.Key != null && (string)de.Value != string.Empty) {
					// The supress_me entry writes its value raw into the tag, with no name, equals
					// sign or quotes.
					if ((string)de.Key == "supress_me") {
						sb.Append((string)de.Value);
					}
					else {
						// Double quotes inside a value become &quot; so the value cannot end the
						// attribute early. Attributes appear in Hashtable enumeration order, not
						// in the order they were set.
						sb.Append(" " + de.Key + "=\"" + ((string)de.Value ?? string.Empty).Replace("\"", "&quot;") + "\"");
					}
				}
			}
		}

		#region Build HTML string
		// Allgemeines Vorgehen zum Erzeugen eines HTML-Strings:
		// Erzeuge einen lokalen StringBuilder
		// Rücke den StringBuilder entsprechend des IndentationLevel ein
		// Füge den Anfang des HTML-Tags hinzu
		// Hänge alle gesetzten Attribute an den lokalen StringBuilder an
		// Schliesse den Start-Tag mit '>' ab
		// Fülle den lokalen StringBuilder mit dem vordefinierten Inhalt
		// Rücke den StringBuilder entsprechend des IndentationLevel ein
		// Füge den Ende-Tag hinzu
		// Gebe den lokalen StringBuilder als String zurück
		protected string BuildHtmlString( string Tag ) {
			StringBuilder sb = new StringBuilder();

			Indent(sb);
			sb.Append(TagOpener + Tag);
			AppendAttributes(ref sb);
			sb.Append(TagCloser);
			if (sbContentBuilder.Length > 0) {
				sb.Append(sbContentBuilder.ToString());
			}
			// The closing tag gets the same indentation as the opening tag and is placed directly
			// after the content.
			Indent(sb);
			sb.Append(EndTagOpener + Tag + TagCloser);
			sb.Append(CrLf);

			return sb.ToString();
		}

		protected string BuildHtmlString( string Tag, string Content ) {
			// Content is appended to sbContentBuilder rather than assigned, so calling
			// ToHtmlString twice without Clear repeats it.
			sbContentBuilder.Append(Content);

			return BuildHtmlString(Tag);
		}

		#endregion

		#region ToHtmlString
		//Gibt den das vorhandene Html-Objekt zurück.
		public abstract string ToHtmlString();
		#endregion
	}

	public class cHtmlUnorderedList : cHtmlElement {
		private const string Tag = "ul";
		private ArrayList items = new ArrayList( 10 );

		public cHtmlUnorderedList() {}

		public cHtmlUnorderedList(string CssClass) {
			Attributes.Add("class", CssClass);
		}

		public cHtmlUnorderedList Add( cHtmlListItem Item ) {
			items.Add( Item );
			return this;
		}

		public override string ToHtmlString() {
			// Each item is rendered and followed by CRLF inside the ul; items stay in the list
			// until Clear runs.
			foreach(cHtmlListItem i in items) {
				sbContentBuilder.Append(string.Format("{0}\r\n", i.ToHtmlString()));
			}

			return BuildHtmlString( Tag );
		}

		public override void Clear() {
			base.Clear();

			items.Clear();
		}
	}

	public class cHtmlListItem : cHtmlElement {
		private const string Tag = "li";
		private string content = string.Empty;

		public cHtmlListItem() {}
		public cHtmlListItem( string Content ) {
			content = Content;
		}

		public cHtmlListItem(string Content, string Id) {
			this.content = Content;
			// Set through the ID property, so the id is escaped with cHtml.EscapeID.
			this.ID = Id;
		}

		public string Content {
			get {
				return content;
			}
			set {
				content = value;
			}
		}

		public override string ToHtmlString() {
			return BuildHtmlString( Tag, content );
		}

		public override void Clear() {
			base.Clear();
			content = string.Empty;
		}
	}

	public class cHtmlFieldset : cHtmlElement {
		private const string Tag = "fieldset";
		private string content = string.Empty;
		private cHtmlLegend legend;


		public cHtmlFieldset() {}

		public cHtmlFieldset(string Id, string Content) {
			this.content = Content;
			this.ID = Id;
		}

		public cHtmlFieldset(string Id, string Content, cHtmlLegend Legend) {
			this.ID = Id;
			this.content = Content;
			this.legend = Legend;
		}

		public string Content {
			get {
				return content; 
			}
			set {
				content = value;
			}
		}

		public override string ToHtmlString() {
			// With a legend, its HTML comes first and the content second, each followed by CRLF;
			// without a legend only the content is used.
			if (null != legend) {
				return BuildHtmlString( Tag, string.Format("{0}\r\n{1}\r\n", legend.ToHtmlString(), this.content ));
			}
			else {
				return BuildHtmlString( Tag, content );
			}
		}

		public override void Clear() {
			base.Clear();
			content = string.Empty;
		}
	}

	public class cHtmlLegend : cHtmlElement {
		private const string Tag = "legend";
		private string content = string.Empty;

		public cHtmlLegend() {}

		public cHtmlLegend(string Content) {
			this.content = Content;
		}

		public cHtmlLegend(string Id, string Content) {
			this.ID = Id;
			this.content = Content;
		}

		public string Content {
			get {
				return content; 
			}
			set {
				content = value;
			}
		}

		public override string ToHtmlString() {
			return BuildHtmlString( Tag, content );
		}

		public override void Clear() {
			base.Clear();
			content = string.Empty;
		}
	}
}
