/*
 * Builds the binary payloads of several update package modules. Each constructor passes its
 * ModuleType and an id to the base class, then sets _length and fills _data. The fixed-format
 * modules fill a generated record, allocate its Size and serialize it from offset 0, while
 * TextModule lays out its bytes by hand. The static ToString methods turn stored payload bytes
 * back into readable text.
 */
namespace RENMENO.Update.Packager
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    //==============================================
    // Classes
    //==============================================
    /// \brief Text module
    public class TextModule : UpdatePackageModule
    {
        /// \brief size of language string
        private const ushort _langSize = 4;

        /// \brief Constructor
        /// \param[in] susyId - Id of update package 
        public TextModule(uint susyId, string lang, string text)
            : base(ModuleType.TextMt, susyId)
        {
            System.Text.Encoding encoding = System.Text.Encoding.UTF8;
            int langsize = encoding.GetByteCount(lang);
            byte[] lgByteArray = new byte[_langSize];

            // The language code fills a 4-byte field. A shorter code leaves trailing zero bytes,
            // and one that encodes to more than 4 bytes makes GetBytes throw an ArgumentException.
            System.Text.Encoding.UTF8.GetBytes(lang, 0, lang.Length, lgByteArray, 0);

            int textsize = encoding.GetByteCount(text);
			// prevent buffer overun!!!
			int r = _langSize - (textsize % _langSize);
			// The text is padded to a multiple of 4 with at least one zero byte. For example, 5
			// bytes gives r = 3 and 8 bytes, 4 bytes gives r = 4 and 8 bytes, and empty text gives
			// 4 bytes.
			textsize += r;
			byte[] txByteArray = new byte[textsize];
			System.Text.Encoding.UTF8.GetBytes(text, 0, text.Length, txByteArray, 0);

            // The payload is 4 language bytes followed by the padded text, so "Hello" takes 4 + 8
            // = 12 bytes.
            _length = (uint)(_langSize + textsize);

            _data = new byte[_length];

            lgByteArray.CopyTo(_data, 0);
            txByteArray.CopyTo(_data, (int)_langSize);
        }
        /// \brief Convert byte array into string
        /// \param[in] byteArrary
        /// \param[in] pos position in byteArrary
        public static string ToString(ref byte[] byteArrary, ref int pos, uint len)
        {
            StringBuilder sb = new StringBuilder();

            if (len < _langSize - 1) { return "Error"; }
            
            // This reads from pos without advancing it: first the 4 language bytes, then len - 4
            // bytes of text, zero padding included.
            string textLang = System.Text.Encoding.UTF8.GetString(byteArrary, pos, _langSize);
            sb.Append(String.Format("Lang={0}; ", textLang));

            string text = System.Text.Encoding.UTF8.GetString(byteArrary, pos + _langSize, (int)(len - _langSize));
            sb.Append(String.Format("Text={0}; ", text));

            return sb.ToString();
        }

        public static string TextToString(ref byte[] byteArrary, ref int pos, uint len)
        {
            StringBuilder sb = new StringBuilder();

            if (len < _langSize - 1) { return "Error"; }

            string textLang = System.Text.Encoding.UTF8.GetString(byteArrary, pos, _langSize);

            string text = System.Text.Encoding.UTF8.GetString(byteArrary, pos + _langSize, (int)(len - _langSize));
            string trimchar = "\0";
            // Trimming NUL characters from both ends removes the padding TextModule adds, so
            // "Hello" followed by three zero bytes comes back as "Hello".
            sb.Append(String.Format("{0}", text.Trim(trimchar.ToCharArray())));

            return sb.ToString();
        }
    }

    //==============================================
    /// \brief Loop start module
    public class LoopStartModule : UpdatePackageModule
    {
        /// \brief Constructor
        /// \param[in] susyId - Id of update package
        /// \param[in] levelCnt level counter
        public LoopStartModule(uint susyId, uint levelCnt)
            : base(ModuleType.LoopStartMt, susyId)
        {
            RENMENO.Data.Odb.Types.Generated.LoopStartFmt loopStartFmt = new Data.Odb.Types.Generated.LoopStartFmt();
            // The label ties this start to its loop end, and Loop passes a value from
            // GenerateUniqueLabel here.
            loopStartFmt.Label.Value = levelCnt;

            int pos = 0;
            _length = (uint)loopStartFmt.Size();
            _data = new byte[_length];
            loopStartFmt.Serialize(_data, ref pos);
        }

        /// \brief Convert byte array into string
        /// \param[in] byteArrary
        /// \param[in] pos position in byteArrary
        public static string ToString(ref byte[] byteArrary, ref int pos)
        {
            RENMENO.Data.Odb.Types.Generated.LoopStartFmt loopStartFmt = new Data.Odb.Types.Generated.LoopStartFmt();
            // Deserialize moves the caller's pos past the record, so reading can continue from
            // there.
            loopStartFmt.Deserialize(byteArrary, ref pos);
            return loopStartFmt.ToString();
        }
    }

    //==============================================
    /// \brief Login module
    public class LoginModule : UpdatePackageModule
    {
        /// \brief Constructor
        /// \param[in] dstSusy Dst Susy
        /// \param[in] dstSer Dst serial nbr
        /// \param[in] dstDev Dst device
        /// \param[in] pwmode password mode
        public LoginModule(UInt16 ctrl, UInt16 dstSusy, UInt32 dstSer, Byte dstDev, UInt32 level, UInt32 time, UInt32 pwmode, string password)
            : base(ModuleType.LoginMt, dstSusy)
        {
            // Apart from ctrl, the destination ids, level, time and pwmode, every header field is
            // set to a fixed constant.
            RENMENO.Data.Odb.Types.Generated.LoginFmt loginFmt = new RENMENO.Data.Odb.Types.Generated.LoginFmt();
            loginFmt.Ctrl.Value = ctrl;
            loginFmt.DstSusy.Value = dstSusy;
            loginFmt.DstSer.Value = dstSer;
            loginFmt.DstDev.Value = dstDev;
            loginFmt.DstFkt.Value = (Byte)0x01;
            loginFmt.SrcSusy.Value = (UInt16)0x0000;
            loginFmt.SrcSer.Value = (UInt32)0x00000000;
            loginFmt.SrcDev.Value = (Byte)0x00;
            loginFmt.SrcFkt.Value = (Byte)0x01;
            loginFmt.Cmd.Value = (Byte)0x0C;
            loginFmt.PCnt.Value = (Byte)0x04;
            loginFmt.ObjNum.Value = (UInt16)0xFFFD;
            loginFmt.DatLen.Value = (UInt16)0x0010;
            loginFmt.P0.Value = (UInt32)level;
            loginFmt.P1.Value = (UInt32)time;
            loginFmt.P2.Value = (UInt32)0x00000000;
            loginFmt.P3.Value = (UInt32)0x00000000;
            loginFmt.Mode.Value = (UInt32)pwmode;

			// A password is used only if it has exactly 24 characters, read as 12 two-digit hex
			// bytes: "0A1B..." gives 0x0A, 0x1B. Any other length writes no password bytes, and a
			// null password throws here.
			if (password.Length == (12 * 2))
			{
				for (int i = 0; i < 12; i++)
				{
					// A pair that is not hex stops the loop. Bytes parsed before it stay set, and
					// the rest keep whatever the new record holds.
					try
					{
						String str = password.Substring(i * 2, 2);
						loginFmt.Passwort.Value[i] = Byte.Parse(str,
						System.Globalization.NumberStyles.HexNumber);
					}
					// skip this conversion if error is detected
					catch (Exception) { break; }
				}
			}

			int pos = 0;
            // The buffer is allocated from Size so the serialized record exactly fills the
            // payload.
            _length = (uint)loginFmt.Size();
            _data = new byte[_length];
            loginFmt.Serialize(_data, ref pos);
        }

        /// \brief Convert byte array into string
        /// \param[in] byteArrary
        /// \param[in] pos position in byteArrary
        public static string ToString(ref byte[] byteArrary, ref int pos)
        {
            RENMENO.Data.Odb.Types.Generated.LoginFmt loginFmt = new RENMENO.Data.Odb.Types.Generated.LoginFmt();
            loginFmt.Deserialize(byteArrary, ref pos);
            return loginFmt.ToString();
        }
    }

    //==============================================
    /// \brief Level end module
    public class LevelEndModule : UpdatePackageModule
    {
        /// \brief Constructor
        /// \param[in] susyId - Id of update package
        /// \param[in] levelCnt level counter
        public LevelEndModule(uint susyId, uint levelCnt)
            : base(ModuleType.LevelEndMt, susyId)
        {
            // This is built the same way as the loop start: a LevelFmt record carrying the level
            // counter, sized by Size and written from offset 0.
            RENMENO.Data.Odb.Types.Generated.LevelFmt levelFmt = new RENMENO.Data.Odb.Types.Generated.LevelFmt();
            levelFmt.Label.Value = levelCnt;

            int pos = 0;
            _length = (uint)levelFmt.Size();
            _data = new byte[_length];
            levelFmt.Serialize(_data, ref pos);
        }
    }
}
