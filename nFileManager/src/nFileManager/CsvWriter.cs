/*
 * Appends delimited text rows to a caller-supplied MemoryStream, encoding every piece with code
 * page 0, the system default. WriteString, WriteDecimal and WriteTimeStamp add cells, putting the
 * separator before every cell except a row's first, and WriteNewLine ends the row. The property
 * setters precompute the separator and line-end bytes, a decimal format string and the culture, so
 * a style change affects only later writes.
 */
using System;
using System.Text;
using System.IO;
using System.Globalization;


namespace nFileManager
{
	/// <summary>
	/// Summary description for CsvWriter.
	/// </summary>
	public class CsvWriter
	{
		#region Enumerations
		public enum SeparatorStyle
		{
			Comma,
			Semicolon,
			Tabulator,
			Colon
		}
		public enum EndOfLineStyle
		{
			Windows,
			Unix,
			Mac
		}
		#endregion

		#region Construct
		private MemoryStream csv;
		/// <summary>
		/// Field initializers have already run, so assigning each property its own field fires the
		/// setters that fill SeparatorBytes, EolBytes, DecFormatString and the culture's
		/// separators; without this step those would stay null. _eol has no initializer and starts
		/// as Windows, the enum's first value.
		/// </summary>
		public CsvWriter(MemoryStream csvStream)
		{
			csv = csvStream;
			Separator = _separator;
			EndOfLine = _eol;
			NumericStyle = _NumericStyle;
		}
		#endregion

		#region Properties
		private SeparatorStyle _separator = SeparatorStyle.Semicolon;
		public SeparatorStyle Separator
		{
			get{return _separator;}
			set
			{
				_separator = value;
				// An unknown value falls into the default branch and produces a semicolon, while
				// _separator keeps the value that was given.
				switch (_separator)
				{
					case SeparatorStyle.Colon:
						SeparatorString=":";break;
					case SeparatorStyle.Comma:
						SeparatorString=",";break;
					case SeparatorStyle.Tabulator:
						SeparatorString="\t";break;
					default:
						SeparatorString=";";break;
				}
				SeparatorBytes=StrToByteArray(SeparatorString);
			}
		}

		private EndOfLineStyle _eol;
		public EndOfLineStyle EndOfLine
		{
			get{return _eol;}
			set
			{
				_eol = value;
				switch (_eol)
				{
					case EndOfLineStyle.Unix: EolBytes=StrToByteArray("\n");break;
					case EndOfLineStyle.Mac: EolBytes=StrToByteArray("\r");break;
					case EndOfLineStyle.Windows:
					default: EolBytes=StrToByteArray("\r\n");break;
				}
			}
		}

		/// <summary>
		/// These are the tokens CsvString(DateTime) replaces: YYYY, MM and DD for date parts, JJJ
		/// for the three-digit day of year, and hh and mm for 24-hour hours and minutes.
		/// </summary>
		public static string[] TimeStampStyles = {"hh:mm","DD.MM.YYYY hh:mm","MM.DD.YYYY hh:mm","JJJ hh:mm"};
		private string _TimeStampStyle=TimeStampStyles[0];
		public string TimeStampStyle
		{
			get
			{
				return _TimeStampStyle;
			}
			set
			{
				_TimeStampStyle=value;
			}
		}

		/// <summary>
		/// In each style, the character after the first # chooses the decimal separator, and the #s
		/// that follow set the maximum number of decimal places.
		/// </summary>
		public static string[] NumericStyles={"#.#","#.##","#.###","#,#","#,##","#,###"};
		private string _NumericStyle=NumericStyles[1];
		public string NumericStyle
		{
			get
			{
				return _NumericStyle;
			}
			set
			{
				_NumericStyle=value;
				// Example: "#,##" gives "{0:0.##}" with a comma as the decimal separator, so
				// 3.14159 prints as 3,14 and 2 prints as 2; each writer has its own culture
				// object, so these changes stay within this instance.
				DecFormatString="{0:0."+_NumericStyle.Substring(2)+"}";
				if (_NumericStyle.IndexOf(".")>0)
				{
					culture.NumberFormat.NumberDecimalSeparator=".";
				}
				else
				{
					culture.NumberFormat.NumberDecimalSeparator=",";
				}
				culture.NumberFormat.NumberGroupSeparator=string.Empty;
			}
		}

		#endregion

		#region Helpers
		private byte[] StrToByteArray(string str)
		{
		   System.Text.Encoding enc = System.Text.Encoding.GetEncoding(0);
		   return enc.GetBytes(str);
		}

		private byte[] _SeparatorBytes;
		private byte[] SeparatorBytes
		{
			get{return _SeparatorBytes;}
			set{_SeparatorBytes=value;}
		}
		private string _SeparatorString;
		public string SeparatorString
		{
			get{return _SeparatorString;}
			set{_SeparatorString=value;}
		}

		private byte[] _EolBytes;
		private byte[] EolBytes
		{
			get{return _EolBytes;}
			set{_EolBytes=value;}
		}

		private CultureInfo culture= new System.Globalization.CultureInfo("en-US");

		private string _DecFormatString;
		private string DecFormatString
		{
			get{return _DecFormatString;}
			set{_DecFormatString=value;}
		}
		#endregion

		#region ByteArrays
		/// <summary>
		/// A value that contains the separator is wrapped in double quotes, and any other value is
		/// written as is; for example, with a comma separator the decimal text 3,14 becomes "3,14".
		/// </summary>
		private string CsvString(string value)
		{
			if (value.IndexOf(SeparatorString)<0)
			{
				return value;
			}
			return string.Format("\"{0}\"",value);
		}
		private string CsvString(decimal decValue)
		{
			string decStr=string.Format(culture.NumberFormat,DecFormatString,decValue);
			return CsvString(decStr);
		}

		/// <summary>
		/// Tokens are replaced in a fixed order, and the replacement is case-sensitive, so MM
		/// (month) and mm (minute) stay distinct; for example, "JJJ hh:mm" on day 64 at 14:07 gives
		/// 064 14:07.
		/// </summary>
		private string CsvString(DateTime dtValue)
		{
			string tmp=_TimeStampStyle;
			tmp=tmp.Replace("JJJ",dtValue.DayOfYear.ToString("000"));
			tmp=tmp.Replace("YYYY",dtValue.ToString("yyyy"));
			tmp=tmp.Replace("MM",dtValue.ToString("MM"));
			tmp=tmp.Replace("DD",dtValue.ToString("dd"));
			tmp=tmp.Replace("hh",dtValue.ToString("HH"));
			tmp=tmp.Replace("mm",dtValue.ToString("mm"));
			return CsvString(tmp);
		}
		/// <summary>
		/// Writes a line of Sep= followed by the current separator, such as Sep=;, and ends it with
		/// the current line end.
		/// </summary>
		public void WriteSeparatorInfo()
		{
			string tmp="Sep="+SeparatorString;
			byte[] byteArray = StrToByteArray(tmp);
			this.csv.Write(byteArray,0,byteArray.Length);			
			WriteNewLine();
		}
		public void WriteNewLine()
		{
			this.csv.Write(EolBytes,0,EolBytes.Length);
			_columnCount=0;
		}
		public void WriteSeparator()
		{
			this.csv.Write(SeparatorBytes,0,SeparatorBytes.Length);
		}
		/// <summary>
		/// Counts the cells written so far in the current row. WriteNewLine resets it, and the
		/// post-increment test below adds a separator before every cell except the first; calling
		/// WriteSeparator directly does not change it.
		/// </summary>
		int _columnCount=0;
		public void WriteString(string value)
		{
			if(_columnCount ++ >0)
			{
				WriteSeparator();
			}
			string tmp=CsvString(value);
			byte[] byteArray = StrToByteArray(tmp);
			this.csv.Write(byteArray,0,byteArray.Length);
		}
		public void WriteDecimal(decimal value)
		{
			if(_columnCount ++ >0)
			{
				WriteSeparator();
			}
			string tmp=CsvString(value);
			byte[] byteArray = StrToByteArray(tmp);
			this.csv.Write(byteArray,0,byteArray.Length);
		}
		public void WriteTimeStamp(DateTime dt)
		{
			if(_columnCount ++ >0)
			{
				WriteSeparator();
			}
			string tmp=CsvString(dt);
			byte[] byteArray = StrToByteArray(tmp);
			this.csv.Write(byteArray,0,byteArray.Length);
		}
		#endregion
	}
}
