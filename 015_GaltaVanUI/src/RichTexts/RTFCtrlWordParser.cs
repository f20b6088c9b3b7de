/*
 * Recognises RTF control words and control symbols in a string and turns each into a
 * ParsedControlWord value. A static table lists every known keyword with its type and either an
 * identifier, a default parameter or a literal character. The static constructor copies that table
 * into 513 hash buckets before any member is used. ParseControlWord is given the position of the
 * first character of a word. It hashes the word the same way the buckets were built and matches it
 * against the bucket's entries. It then reads any signed numeric parameter and one delimiting
 * space, fills the result, and returns the position after everything it consumed.
 */
using System;

namespace GaltaVan.UI.RichTexts
{
	/// <summary>
	/// Static class used for the parsing of RTF control words.
	/// Implements a fixed length hashtable for quick lookup.
	/// </summary>
	sealed internal class RTFCtrlWordParser
	{
        internal static readonly RTFControlWord[] RTFControlWords = {
			new RTFControlWord("plain",CtrlWordType.Character,CtrlWordId.FMT_Plain),
			new RTFControlWord("b",1,CtrlWordType.Character,CtrlWordId.FMT_Bold),
			new RTFControlWord("i",1,CtrlWordType.Character,CtrlWordId.FMT_Italic),
			new RTFControlWord("cf",CtrlWordType.Character,CtrlWordId.FMT_ForeColor),
			new RTFControlWord("cb",CtrlWordType.Character,CtrlWordId.FMT_BackColor),
			new RTFControlWord("dn",6,CtrlWordType.Character,CtrlWordId.FMT_Font_OffsetDown),
			new RTFControlWord("sub",CtrlWordType.Character,CtrlWordId.FMT_SubScript),
			new RTFControlWord("nosupersub",CtrlWordType.Character,CtrlWordId.FMT_NormalScript),
			new RTFControlWord("f",CtrlWordType.Character,CtrlWordId.FMT_Font),
			new RTFControlWord("fs",24,CtrlWordType.Character,CtrlWordId.FMT_FontSize),
			new RTFControlWord("frs",CtrlWordType.Character,CtrlWordId.FMT_FontRequestedSize),
			new RTFControlWord("ul",1,CtrlWordType.Character,CtrlWordId.FMT_Underline),
			new RTFControlWord("uld",2,true,CtrlWordType.Character,CtrlWordId.FMT_Underline),
			new RTFControlWord("uldb",3,true,CtrlWordType.Character,CtrlWordId.FMT_Underline),
			new RTFControlWord("ulnone",0,true,CtrlWordType.Character,CtrlWordId.FMT_Underline),
			new RTFControlWord("ulw",4,true,CtrlWordType.Character,CtrlWordId.FMT_Underline),
			new RTFControlWord("uldash",5,true,CtrlWordType.Character,CtrlWordId.FMT_Underline),
			new RTFControlWord("uldashd",6,true,CtrlWordType.Character,CtrlWordId.FMT_Underline),
			new RTFControlWord("uldashdd",7,true,CtrlWordType.Character,CtrlWordId.FMT_Underline),
			new RTFControlWord("ulth",8,true,CtrlWordType.Character,CtrlWordId.FMT_Underline),
			new RTFControlWord("ulwave",9,true,CtrlWordType.Character,CtrlWordId.FMT_Underline),
			new RTFControlWord("up",6,CtrlWordType.Character,CtrlWordId.FMT_Font_OffsetUp),
			new RTFControlWord("super",CtrlWordType.Character,CtrlWordId.FMT_SuperScript),
			new RTFControlWord("lang",CtrlWordType.Character,CtrlWordId.FMT_Language),
			new RTFControlWord("animtext",CtrlWordType.Character,CtrlWordId.FMT_Animation),
			new RTFControlWord("caps",1,CtrlWordType.Character,CtrlWordId.FMT_Caps),
			new RTFControlWord("charscalex",100,CtrlWordType.Character,CtrlWordId.FMT_CharScale),
			new RTFControlWord("deleted",1,CtrlWordType.Character,CtrlWordId.FMT_Deleted),
			new RTFControlWord("embo",0,CtrlWordType.Character,CtrlWordId.FMT_Embossed),
			new RTFControlWord("impr",CtrlWordType.Character,CtrlWordId.FMT_Engraved),
			new RTFControlWord("expnd",CtrlWordType.Character,CtrlWordId.FMT_Expansion),
			new RTFControlWord("expndtw",CtrlWordType.Character,CtrlWordId.FMT_ExpansionTwips),
			new RTFControlWord("kerning",CtrlWordType.Character,CtrlWordId.FMT_Kerning),
			new RTFControlWord("outl",1,CtrlWordType.Character,CtrlWordId.FMT_Outline),
			new RTFControlWord("scaps",1,CtrlWordType.Character,CtrlWordId.FMT_SmallCaps),
			new RTFControlWord("shad",1,CtrlWordType.Character,CtrlWordId.FMT_Shadow),
			new RTFControlWord("strike",1,CtrlWordType.Character,CtrlWordId.FMT_Strikeout),
			new RTFControlWord("strikedl",CtrlWordType.Character,CtrlWordId.FMT_StrikeDblout),
			new RTFControlWord("v",CtrlWordType.Character,CtrlWordId.FMT_Hidden),
			new RTFControlWord("rtlch",CtrlWordType.Character,CtrlWordId.FMT_RightToLeft),
			new RTFControlWord("ltrch",CtrlWordType.Character,CtrlWordId.FMT_LeftToRight),
			new RTFControlWord("cs",CtrlWordType.Character,CtrlWordId.FMT_CharID),

			new RTFControlWord("cchs",CtrlWordType.Character,CtrlWordId.FMT_CharCharset),

			new RTFControlWord("cgrid",CtrlWordType.Character,CtrlWordId.FMT_CharGrid),

			new RTFControlWord("chshdng",CtrlWordType.Character,CtrlWordId.FMT_CharShading),

			new RTFControlWord("chcfpat",CtrlWordType.Character,CtrlWordId.FMT_CharForeColor),

			new RTFControlWord("chcbpat",CtrlWordType.Character,CtrlWordId.FMT_CharBackColor),

			new RTFControlWord("chbrdr",CtrlWordType.Character,CtrlWordId.FMT_CharBorder),

			new RTFControlWord("chbghoriz",0,true, CtrlWordType.Character,CtrlWordId.FMT_CharBGStyle),
			new RTFControlWord("chbgvert",1,true, CtrlWordType.Character,CtrlWordId.FMT_CharBGStyle),
			new RTFControlWord("chbgfdiag",2,true, CtrlWordType.Character,CtrlWordId.FMT_CharBGStyle),
			new RTFControlWord("chbgbdiag",3,true, CtrlWordType.Character,CtrlWordId.FMT_CharBGStyle),
			new RTFControlWord("chbgcross",4,true, CtrlWordType.Character,CtrlWordId.FMT_CharBGStyle),
			new RTFControlWord("chbgdcross",5,true, CtrlWordType.Character,CtrlWordId.FMT_CharBGStyle),
			new RTFControlWord("chbgdkhoriz",6,true, CtrlWordType.Character,CtrlWordId.FMT_CharBGStyle),
			new RTFControlWord("chbgdkvert",7,true, CtrlWordType.Character,CtrlWordId.FMT_CharBGStyle),
			new RTFControlWord("chbgdkfdiag",8,true, CtrlWordType.Character,CtrlWordId.FMT_CharBGStyle),
			new RTFControlWord("chbgdkbdiag",9,true, CtrlWordType.Character,CtrlWordId.FMT_CharBGStyle),
			new RTFControlWord("chbgdkcross",10,true, CtrlWordType.Character,CtrlWordId.FMT_CharBGStyle),
			new RTFControlWord("chbgdkdcross",11,true, CtrlWordType.Character,CtrlWordId.FMT_CharBGStyle),

			new RTFControlWord("tx",CtrlWordType.Paragraph,CtrlWordId.FMT_TabStop),
			new RTFControlWord("tqr",1,true,CtrlWordType.Paragraph, CtrlWordId.FMT_TabAlignment),
			new RTFControlWord("tqc",2,true,CtrlWordType.Paragraph, CtrlWordId.FMT_TabAlignment),
			new RTFControlWord("tqdec",3,true,CtrlWordType.Paragraph, CtrlWordId.FMT_TabAlignment),

			new RTFControlWord("tb",CtrlWordType.Paragraph,CtrlWordId.FMT_TabBar),

			new RTFControlWord("tldot",CtrlWordType.Paragraph,CtrlWordId.FMT_TabLeaderDot),
			new RTFControlWord("tlhyph",CtrlWordType.Paragraph,CtrlWordId.FMT_TabLeaderHyphen),
			new RTFControlWord("tlul",CtrlWordType.Paragraph,CtrlWordId.FMT_TabLeaderUnderline),
			new RTFControlWord("tlth",CtrlWordType.Paragraph,CtrlWordId.FMT_TabLeaderThick),
			new RTFControlWord("tleq",CtrlWordType.Paragraph,CtrlWordId.FMT_TabLeaderEqual),
				
			new RTFControlWord("fi",CtrlWordType.Paragraph,CtrlWordId.FMT_FirstIndent),
			new RTFControlWord("li",CtrlWordType.Paragraph,CtrlWordId.FMT_LeftIndent),
			new RTFControlWord("ri",CtrlWordType.Paragraph,CtrlWordId.FMT_RightIndent),

			new RTFControlWord("sb",CtrlWordType.Paragraph,CtrlWordId.FMT_SpaceBefore),
			new RTFControlWord("sa",CtrlWordType.Paragraph,CtrlWordId.FMT_SpaceAfter),
			new RTFControlWord("sl",CtrlWordType.Paragraph,CtrlWordId.FMT_LineSpacing),
			new RTFControlWord("slmult",CtrlWordType.Paragraph,CtrlWordId.FMT_LineSpacingMultiple),				
			new RTFControlWord("qc",2,true,CtrlWordType.Paragraph, CtrlWordId.FMT_Alignment),
			new RTFControlWord("ql",0,true,CtrlWordType.Paragraph, CtrlWordId.FMT_Alignment),
			new RTFControlWord("qr",1,true,CtrlWordType.Paragraph, CtrlWordId.FMT_Alignment),
			new RTFControlWord("qj",4,true,CtrlWordType.Paragraph, CtrlWordId.FMT_Alignment),

			new RTFControlWord("shading",CtrlWordType.Paragraph,CtrlWordId.FMT_DefShading),
			new RTFControlWord("cfpat",CtrlWordType.Paragraph,CtrlWordId.FMT_DefForeColor),
			new RTFControlWord("cbpat",CtrlWordType.Paragraph,CtrlWordId.FMT_DefBackColor),

			new RTFControlWord("pard",CtrlWordType.Paragraph,CtrlWordId.FMT_Clear),
			new RTFControlWord("sectd",CtrlWordType.Paragraph,CtrlWordId.FMT_NewSection),

			new RTFControlWord("nowidctlpar",0,true,CtrlWordType.Paragraph,CtrlWordId.FMT_WidowControl),
			new RTFControlWord("widctlpar",1,true,CtrlWordType.Paragraph,CtrlWordId.FMT_WidowControl),
			new RTFControlWord("keep",CtrlWordType.Paragraph,CtrlWordId.FMT_KeepTogether),
			new RTFControlWord("keepn",CtrlWordType.Paragraph,CtrlWordId.FMT_KeepWithNext),
			new RTFControlWord("s",CtrlWordType.Paragraph,CtrlWordId.FMT_ParaIndex),
			new RTFControlWord("intbl",CtrlWordType.Paragraph,CtrlWordId.FMT_InTable),
			new RTFControlWord("hyphpar",CtrlWordType.Paragraph,CtrlWordId.FMT_Hyphenation),
			new RTFControlWord("noline",CtrlWordType.Paragraph,CtrlWordId.FMT_SuppressLineNumber),
			new RTFControlWord("outlinelevel",CtrlWordType.Paragraph,CtrlWordId.FMT_OutlineLevel),
			new RTFControlWord("level",CtrlWordType.Paragraph,CtrlWordId.FMT_TextLevel),

			new RTFControlWord("par",CtrlWordType.SpecialCharacter,'\r'),
			new RTFControlWord("sect",CtrlWordType.SpecialCharacter,'\x1F'),
			new RTFControlWord("line",CtrlWordType.SpecialCharacter,'\x0B'),
			new RTFControlWord("\n",CtrlWordType.SpecialCharacter,'\x0B'),
			new RTFControlWord("\r",CtrlWordType.SpecialCharacter,'\x0B'),
			new RTFControlWord("tab",CtrlWordType.SpecialCharacter,'\x09'),
			new RTFControlWord("-",CtrlWordType.SpecialCharacter,'\x19'),
			new RTFControlWord("ldblquote",CtrlWordType.SpecialCharacter,'\x93'),
			new RTFControlWord("rdblquote",CtrlWordType.SpecialCharacter,'\x94'),
			new RTFControlWord("bullet",CtrlWordType.SpecialCharacter,'·'),
			new RTFControlWord("endash",CtrlWordType.SpecialCharacter,'–'),
			new RTFControlWord("emdash",CtrlWordType.SpecialCharacter,'—'),
			new RTFControlWord("lquote",CtrlWordType.SpecialCharacter,'‘'),
			new RTFControlWord("rquote",CtrlWordType.SpecialCharacter,'’'),
			new RTFControlWord("{",CtrlWordType.SpecialCharacter,'{'),
			new RTFControlWord("}",CtrlWordType.SpecialCharacter,'}'),
			new RTFControlWord("\\",CtrlWordType.SpecialCharacter,'\\'),
			new RTFControlWord("~",CtrlWordType.SpecialCharacter,'\x1D'),
			new RTFControlWord("emspace",CtrlWordType.SpecialCharacter,'\x1D'),
			new RTFControlWord("enspace",CtrlWordType.SpecialCharacter,'\x1D'),
			new RTFControlWord("_",CtrlWordType.SpecialCharacter,'\x1C'),

			new RTFControlWord("bin",CtrlWordType.Special,CtrlWordId.SPC_Binary),
			new RTFControlWord("*",CtrlWordType.Special,CtrlWordId.SPC_ControlSpec),
			new RTFControlWord("'",CtrlWordType.Special,CtrlWordId.SPC_HexValue),

			new RTFControlWord("deff",CtrlWordType.Information,CtrlWordId.INF_DefaultFont),
			new RTFControlWord("deftab",720,CtrlWordType.Information,CtrlWordId.INF_DefaultTab),
			new RTFControlWord("widowctrl",CtrlWordType.Information,CtrlWordId.INF_Widow),
			new RTFControlWord("deflang",CtrlWordType.Information,CtrlWordId.INF_DefaultLanguage),

			new RTFControlWord("colortbl",CtrlWordType.Destination,CtrlWordId.DST_ColorTable),
			new RTFControlWord("red",CtrlWordType.ColorComponent,CtrlWordId.CC_Red),
			new RTFControlWord("green",CtrlWordType.ColorComponent,CtrlWordId.CC_Green),
			new RTFControlWord("blue",CtrlWordType.ColorComponent,CtrlWordId.CC_Blue),

			new RTFControlWord("fonttbl",CtrlWordType.Destination,CtrlWordId.DST_FontTable),
			new RTFControlWord("fnil",0,true,CtrlWordType.FontFamily,CtrlWordId.FF_FontFamily),
			new RTFControlWord("froman",16,true,CtrlWordType.FontFamily,CtrlWordId.FF_FontFamily),
			new RTFControlWord("fswiss",32,true,CtrlWordType.FontFamily,CtrlWordId.FF_FontFamily),
			new RTFControlWord("fmodern",48,true,CtrlWordType.FontFamily,CtrlWordId.FF_FontFamily),
			new RTFControlWord("fscript",64,true,CtrlWordType.FontFamily,CtrlWordId.FF_FontFamily),
			new RTFControlWord("fdecor",80,true,CtrlWordType.FontFamily,CtrlWordId.FF_FontFamily),
			new RTFControlWord("ftech",0,true,CtrlWordType.FontFamily,CtrlWordId.FF_FontFamily),
			new RTFControlWord("fbidi",0,true,CtrlWordType.FontFamily,CtrlWordId.FF_FontFamily),
			new RTFControlWord("fcharset",0,CtrlWordType.FontFamily,CtrlWordId.FF_FontCharset),
			new RTFControlWord("fprq",0,CtrlWordType.FontFamily,CtrlWordId.FF_FontPitch),

			new RTFControlWord("chpgn",CtrlWordType.Field,CtrlWordId.FMT_PageNumber),

			new RTFControlWord("pict",CtrlWordType.Destination,CtrlWordId.DST_Picture),
			new RTFControlWord("wmetafile",1,CtrlWordType.Picture,CtrlWordId.PIC_Metafile),
			new RTFControlWord("picw",CtrlWordType.Picture,CtrlWordId.PIC_Width),
			new RTFControlWord("pich",CtrlWordType.Picture,CtrlWordId.PIC_Height),
			new RTFControlWord("picwgoal",CtrlWordType.Picture,CtrlWordId.PIC_DesiredWidth),
			new RTFControlWord("pichgoal",CtrlWordType.Picture,CtrlWordId.PIC_DesiredHeight),
			new RTFControlWord("picscalex",CtrlWordType.Picture,CtrlWordId.PIC_ScaleX),
			new RTFControlWord("picscaley",CtrlWordType.Picture,CtrlWordId.PIC_ScaleY),
			new RTFControlWord("piccropt",CtrlWordType.Picture,CtrlWordId.PIC_CropTop),
			new RTFControlWord("piccropb",CtrlWordType.Picture,CtrlWordId.PIC_CropBottom),
			new RTFControlWord("piccropl",CtrlWordType.Picture,CtrlWordId.PIC_CropLeft),
			new RTFControlWord("piccropr",CtrlWordType.Picture,CtrlWordId.PIC_CropRight),

			new RTFControlWord("rtf",CtrlWordType.Document,CtrlWordId.DC_RTFTag),

			new RTFControlWord("header",CtrlWordType.Destination,CtrlWordId.DST_Header),
			new RTFControlWord("footer",CtrlWordType.Destination,CtrlWordId.DST_Footer),
			new RTFControlWord("revtbl",CtrlWordType.Destination,CtrlWordId.DST_RevisionTable),
			new RTFControlWord("stylesheet",CtrlWordType.Destination,CtrlWordId.DST_StyleSheet),
			new RTFControlWord("filetbl",CtrlWordType.Destination,CtrlWordId.DST_FileTable),
			new RTFControlWord("field",CtrlWordType.Destination,CtrlWordId.DST_Field),
			new RTFControlWord("fldinst",CtrlWordType.Destination,CtrlWordId.DST_FieldInstructions),
			new RTFControlWord("fldrslt",CtrlWordType.Destination,CtrlWordId.DST_FieldResults),

			new RTFControlWord("author",CtrlWordType.Destination,CtrlWordId.DST_Ignore),
			new RTFControlWord("buptim",CtrlWordType.Destination,CtrlWordId.DST_Ignore),
			new RTFControlWord("comment",CtrlWordType.Destination,CtrlWordId.DST_Ignore),
			new RTFControlWord("creattim",CtrlWordType.Destination,CtrlWordId.DST_Ignore),
			new RTFControlWord("doccomm",CtrlWordType.Destination,CtrlWordId.DST_Ignore),
			new RTFControlWord("footerf",CtrlWordType.Destination,CtrlWordId.DST_Ignore),
			new RTFControlWord("footerl",CtrlWordType.Destination,CtrlWordId.DST_Ignore),
			new RTFControlWord("footerr",CtrlWordType.Destination,CtrlWordId.DST_Ignore),
			new RTFControlWord("footnote",CtrlWordType.Destination,CtrlWordId.DST_Ignore),
			new RTFControlWord("ftncn",CtrlWordType.Destination,CtrlWordId.DST_Ignore),
			new RTFControlWord("ftnsep",CtrlWordType.Destination,CtrlWordId.DST_Ignore),
			new RTFControlWord("ftnsepc",CtrlWordType.Destination,CtrlWordId.DST_Ignore),
			new RTFControlWord("headerf",CtrlWordType.Destination,CtrlWordId.DST_Ignore),
			new RTFControlWord("headerl",CtrlWordType.Destination,CtrlWordId.DST_Ignore),
			new RTFControlWord("headerr",CtrlWordType.Destination,CtrlWordId.DST_Ignore),
			new RTFControlWord("info",CtrlWordType.Destination,CtrlWordId.DST_Ignore),
			new RTFControlWord("keywords",CtrlWordType.Destination,CtrlWordId.DST_Ignore),
			new RTFControlWord("operator",CtrlWordType.Destination,CtrlWordId.DST_Ignore),
			new RTFControlWord("printim",CtrlWordType.Destination,CtrlWordId.DST_Ignore),
			new RTFControlWord("private1",CtrlWordType.Destination,CtrlWordId.DST_Ignore),
			new RTFControlWord("revtime",CtrlWordType.Destination,CtrlWordId.DST_Ignore),
			new RTFControlWord("rxe",CtrlWordType.Destination,CtrlWordId.DST_Ignore),
			new RTFControlWord("subject",CtrlWordType.Destination,CtrlWordId.DST_Ignore),
			new RTFControlWord("tc",CtrlWordType.Destination,CtrlWordId.DST_Ignore),
			new RTFControlWord("title",CtrlWordType.Destination,CtrlWordId.DST_Ignore),
			new RTFControlWord("txe",CtrlWordType.Destination,CtrlWordId.DST_Ignore),
			new RTFControlWord("xe",CtrlWordType.Destination,CtrlWordId.DST_Ignore)};
		
		/// <summary>
		/// Hashtable that holds an array for each hashcode.
		/// </summary>
        private static RTFControlWord[][] ctrlWordsHashTable = new RTFControlWord[513][];
		
		/// <summary>
		/// All members are static, so the private constructor keeps the class from being
		/// instantiated.
		/// </summary>
		private RTFCtrlWordParser() {}

		/// <summary>
		/// Builds the hashtable containing the control words.
		/// </summary>
		private static void BuildHashTable()
		{
			// Each keyword's hash is the sum of its character codes, each weighted by its 1-based
			// position, then taken modulo 513. For example, "b" gives 98 and lands in bucket 98.
			// "fs" gives 102*1 + 115*2 = 332 and lands in bucket 332. Keywords with the same
			// result share a bucket.
			for(int i=0;i<RTFControlWords.Length;i++)
			{
				int key = 0;
                String keyWord = RTFControlWords[i].keyWord;
				for(int j=0;j<keyWord.Length;j++)
				{
					// The weight j+1 must stay in step with the cnt+1 weighting in
					// ParseControlWord, or no multi-letter keyword would ever be found.
					key += (keyWord[j]*(j+1));
				}
				// The modulus must equal the bucket array length of 513, so every key indexes
				// inside the array.
				key %= 513;
				
				int cwArrLen = 0;
				// A bucket grows by exactly one slot per keyword: the old array is copied into a
				// new one that is one element longer. Entries therefore keep their table order
				// inside a bucket, and lookup finds the earlier entry first.
				RTFControlWord[] cwArr = ctrlWordsHashTable[key];
				if(cwArr!=null)
				{
					cwArrLen = cwArr.Length;
					RTFControlWord[] tempCwArr = new RTFControlWord[cwArrLen+1];
					cwArr.CopyTo(tempCwArr,0);
					cwArr = tempCwArr;
				}
				else
				{
					cwArr = new RTFControlWord[1];
				}
				// cwArrLen is the old bucket length (0 for a new bucket), so the new keyword
				// always goes into the last slot.
				cwArr[cwArrLen] = RTFControlWords[i];
				ctrlWordsHashTable[key] = cwArr;
			}
		}

		/// <summary>
		/// Reads a make character hex string.
		/// </summary>
		/// <param name="str">String to parse.</param>
		/// <param name="index">Index of the string.</param>
		/// <param name="digits">number of digits to read.</param>
		/// <returns>Character represented by the hex value.</returns>
		private static uint GetHexValue(String str,ref int index,int digits)
		{
			// Reads up to digits hexadecimal characters, in either case, starting at index. Each
			// consumed digit advances index. The loop stops without consuming at the first non-hex
			// character. For "e9" the result is 14*16 + 9 = 233 and index moves by 2; for "e " it
			// is 14 and index moves by 1.
			uint retVal = 0;
			for(int i=0;i<digits;i++)
			{
				// str is indexed with no length check. The digits, or a non-hex character ending
				// them, must lie inside the string.
				char c = str[index];
				if(c>='0' && c<='9')
				{
					retVal*=16;
					retVal += (uint)(c-'0');
				}
				else if(c>='a' && c<='f')
				{
					retVal*=16;
					retVal += (uint)(c-'a') + 10;
				}
				else if(c>='A' && c<='F')
				{
					retVal*=16;
					retVal += (uint)(c-'A') + 10;
				}
				else
				{
					break;
				}
				index++;
			}
			return retVal;
		}

		/// <summary>
		/// Reads a control word parameter.
		/// </summary>
		/// <param name="str">String to parse.</param>
		/// <param name="index">Index of the string.</param>
		/// <returns>Parameter value.</returns>
		private static int GetParameter(String str,ref int index)
		{
			// Reads an optional '-' followed by decimal digits, stopping at the first non-digit or
			// at the end of the string, and leaves index on the first unconsumed character. For
			// "-15 " it returns -15 and index rests on the space. A lone "-" returns 0 with index
			// just past the sign.
			int retVal = 0;
			bool neg = false;
			// str[index] is read before any bounds test, so index must be inside the string on
			// entry.
			if(str[index]=='-')
			{
				neg = true;
				index++;
			}
			while(index<str.Length)
			{
				char c = str[index];
				if(c>='0' && c<='9')
				{
					retVal *= 10;
					retVal += (c-'0');
					index++;
				}
				else
				{
					break;
				}
			}
			return (neg) ? -retVal : retVal;
		}

		/// <summary>
		/// Check if the keyword is equal the string within the
		/// given indeces.
		/// </summary>
		/// <param name="keyWord">Keyword to compare</param>
		/// <param name="str">String to check.</param>
		/// <param name="startIndex">Index to start.</param>
		/// <param name="endIndex">Index to stop.</param>
		/// <returns>True if a match else false.</returns>
		internal static bool KeyWordEquals(String keyWord,String str,int startIndex,int endIndex)
		{
			// endIndex is exclusive. Comparing lengths first rejects most keywords that share a
			// bucket without any character loop. The comparison is ordinal and case-sensitive.
			int len = endIndex - startIndex;
			if(keyWord.Length!=len)
			{
				return false;
			}
			for(int i=0;i<len;i++)
			{
				if(keyWord[i]!=str[startIndex+i])
				{
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Parses a control word.
		/// </summary>
		/// <param name="str">RTF string to parse.</param>
		/// <param name="startIndex">Start index into the string.</param>
		/// <param name="ctrlWord">Parsed control word.</param>
		/// <returns></returns>
		internal static int ParseControlWord(String str,int startIndex,out ParsedControlWord ctrlWord)
		{
			// startIndex must point at the first character of the word itself, because
			// KeyWordEquals compares the keyword against str from startIndex up to the end of the
			// scan. The first character gets weight 1, matching BuildHashTable.
			char ch = str[startIndex];
			int keyWordHash = (int)ch;
			int index = startIndex+1;
			int cnt = 1;
			bool controlSymbol = false;
			// Only lowercase a–z letters form a word, so uppercase letters, digits, '-' and spaces
			// end the scan. Any other first character is a one-character control symbol whose hash
			// is its own code.
			if(ch>='a' && ch<='z')
			{
				// There is no end-of-string test here. The input must hold at least one character
				// after the letters of the word.
				while(str[index]>='a' && str[index]<='z')
				{
					keyWordHash+=(str[index]*(cnt+1));		
					index++;
					cnt++;
				}
			}
			else
			{
				controlSymbol = true;
			}

			// The same modulo as BuildHashTable selects the bucket. If the bucket is empty, or no
			// entry's text matches, rtfctrlWord stays null and the word is reported as Unknown
			// below.
			int hindex = keyWordHash%513;
			int ind = 0;
			RTFControlWord rtfctrlWord = null;
			RTFControlWord[] cwArr = ctrlWordsHashTable[hindex];
			if(cwArr!=null)
			{
				// Colliding keywords share a bucket, so each candidate is checked against the
				// actual text rather than trusting the hash. For example, "\fs" reaches bucket 332
				// and must still equal "fs" exactly.
				for(;ind<cwArr.Length;ind++)
				{
					String keyWord = cwArr[ind].keyWord;
					if(KeyWordEquals(keyWord,str,startIndex,index))
					{
						rtfctrlWord = cwArr[ind];
						break;
					}
				}
			}
			// The hex escape "\'" is turned straight into a character. For "\'e9" the two hex
			// digits give (char)233, and index ends after them. No numeric parameter or trailing
			// space is read in this case.
			if(rtfctrlWord!=null && rtfctrlWord.cwType == CtrlWordType.Special && rtfctrlWord.cwId == CtrlWordId.SPC_HexValue)
			{
				ctrlWord.cwType = CtrlWordType.SpecialCharacter;
				ctrlWord.ch = (char)GetHexValue(str,ref index, 2);
				ctrlWord.cwId = CtrlWordId.CC_INVALID;
				ctrlWord.parameter = 0;
				ctrlWord.parameterGiven = false;
				ctrlWord.data = null;
			}
			else
			{
				bool parameterGiven = false;
				ctrlWord.parameter = 0;
				
				// Control symbols such as "\{" consume only their single character. Only letter
				// words can carry a parameter and a delimiting space.
				if(!controlSymbol)
				{
					ch = str[index];
					// A '-' counts as the start of a parameter, so "\li-360" gives -360. A '-'
					// with no digits after it still sets parameterGiven, with a value of 0.
					if((ch>='0' && ch<='9')||ch=='-')
					{
						parameterGiven = true;
						ctrlWord.parameter = GetParameter(str,ref index);
					}
					
					// One space after a word is its delimiter and is consumed here, so it never
					// reaches the caller as text. Only a single space is consumed.
					if(str[index]==' ')
					{
						index++;
					}
				}
				
				if(rtfctrlWord!=null)
				{
					ctrlWord.cwType = rtfctrlWord.cwType;
					// Special-character entries return the literal character and an invalid
					// identifier. All other types return their identifier and a null character, so
					// callers must check cwType before reading either field.
					if(rtfctrlWord.cwType == CtrlWordType.SpecialCharacter)
					{
						ctrlWord.ch = rtfctrlWord.ch;
						ctrlWord.cwId = CtrlWordId.CC_INVALID;
					}
					else
					{
						ctrlWord.cwId = rtfctrlWord.cwId;
						ctrlWord.ch = '\0';
					}

					// Examples: "\b" has no parameter and takes the default 1. "\b0" keeps 0
					// because the "b" entry does not force its default. "\qc" and "\qc7" both give
					// 2 because that entry forces its value. "\fs" gives the default 24.
					if(!parameterGiven || rtfctrlWord.useDefault)
					{
						ctrlWord.parameter = rtfctrlWord.defValue;
					}
					// parameterGiven still reports whether digits were actually present, even when
					// a forced default replaced their value.
					ctrlWord.parameterGiven = parameterGiven;
					ctrlWord.data = null;
				}
				else
				{
					// An unrecognised word is reported with neutral fields. The index still moves
					// past the word, its parameter and its space, so the caller can skip the word
					// and continue.
					ctrlWord.cwType = CtrlWordType.Unknown;
					ctrlWord.cwId = CtrlWordId.CC_INVALID;
					ctrlWord.ch = '\0';
					ctrlWord.data = null;
					ctrlWord.parameter = 0;
					ctrlWord.parameterGiven = false;
				}
			}
			// The returned position is the first character not consumed. The caller resumes
			// scanning from here.
			return index;
		}

		/// <summary>
		/// C# runs the static field initializers before this body. RTFControlWords and the empty
		/// bucket array therefore already exist when BuildHashTable fills the buckets, and this all
		/// happens before the first parse.
		/// </summary>
		static RTFCtrlWordParser()
		{
			BuildHashTable();
		}
	}

	/// <summary>
	/// Class describing a control word.
	/// </summary>
	sealed internal class RTFControlWord
	{
		/// <summary>
		/// A parameter written in the text overrides defValue, because useDefault is left false.
		/// </summary>
		internal RTFControlWord(String keyWord, int defValue, CtrlWordType cwType, CtrlWordId cwId)
		{
			this.keyWord = keyWord;
			this.defValue = defValue;
			this.cwType = cwType;
			this.cwId = cwId;
		}
		/// <summary>
		/// With useDefault true, ParseControlWord reports defValue for this keyword whether or not
		/// a parameter is written.
		/// </summary>
		internal RTFControlWord(String keyWord, int defValue, bool useDefault, CtrlWordType cwType, CtrlWordId cwId)
		{
			this.keyWord = keyWord;
			this.defValue = defValue;
			this.useDefault = useDefault;
			this.cwType = cwType;
			this.cwId = cwId;
		}
		/// <summary>
		/// Used for SpecialCharacter entries. cwId and defValue keep their default values, and
		/// ParseControlWord sets the identifier to CC_INVALID for these entries anyway.
		/// </summary>
		internal RTFControlWord(String keyWord, CtrlWordType cwType,char ch)
		{
			this.keyWord = keyWord;
			this.cwType = cwType;
			this.ch = ch;
		}
		/// <summary>
		/// defValue stays 0, so a word built this way reports 0 when no parameter is written.
		/// </summary>
		internal RTFControlWord(String keyWord, CtrlWordType cwType,CtrlWordId cwId)
		{
			this.keyWord = keyWord;
			this.cwType = cwType;
			this.cwId = cwId;
		}

		/// <summary>
		/// The keyword is both hashed into a bucket and compared character by character during
		/// lookup, so it must be written exactly as it appears in RTF text.
		/// </summary>
		internal String keyWord;
		/// <summary>
		/// Reported as the parameter when none is written, or always when useDefault is set.
		/// </summary>
		internal int defValue;
		internal bool useDefault;
		internal CtrlWordType cwType;
		/// <summary>
		/// The character emitted for SpecialCharacter entries. Other entry types leave it unset.
		/// </summary>
		internal char ch;
		internal CtrlWordId cwId;
	}
}
