/*
 * Turns an RTF string into a RichTextData: the document text plus runs of character properties and
 * paragraph records. SetRtfString resets all per-document state, and GetDocumentText parses on its
 * first call. ParseRtfHeader reads the font and colour tables and the document defaults and finds
 * where body content begins; ParseRtfDestination then walks the body with a StateStack that
 * mirrors brace nesting. Between text runs, ParseControlWords consumes braces and control words
 * and dispatches through HandleControlWord to SetCharProperty, SetParaProperty, ParseTabs or a
 * skip of the whole destination. The tables and default formats filled by the header are read
 * later by the body's control words.
 */
namespace GaltaVan.UI.RichTexts
{
    using System;
    using System.Drawing;

    public class RtfParser
    {
        /// <summary>
        /// Plain text runs stop at these; CR and LF end a run because line breaks are dropped from
        /// the text, not copied.
        /// </summary>
        private static readonly char[] plainBlockEnders = new char[] { '\\', '{', '}', '\n', '\r' };
        /// <summary>
        /// Used when skipping text: the scan jumps straight to the next character that can change
        /// group depth or start a control word.
        /// </summary>
        private static readonly char[] richTextCtrlChars = new char[] { '\\', '{', '}' };
        /// <summary>
        /// A font name runs up to the next of these, so in "Arial;" the name is "Arial".
        /// </summary>
        private static readonly char[] fontNameEnders = new char[] { '{', '}', ';' };
        /// <summary>
        /// Number of committed entries in colorTable; \cf, \cfpat and \cbpat indexes at or beyond
        /// it are ignored.
        /// </summary>
        private int nColorTableEntries;
        /// <summary>
        /// Valid entries in fontTable; zero makes FindFont fall back to DefaultFontTable.
        /// </summary>
        private int nFontTableEntries;
        private string rtfStr;
        /// <summary>
        /// False until GetDocumentText parses rtfStr; SetRtfString clears it so the next call
        /// parses again.
        /// </summary>
        private bool strParsed;
        private RichTextData documentText = new RichTextData(false);
        /// <summary>
        /// Default tab width in points; 36 is 720 twips divided by 20, the same conversion
        /// ParseRtfHeader applies to \deftab.
        /// </summary>
        private float defaultTabWidth = 36f;
        /// <summary>
        /// Base character format that \plain restores; ParseFontTable resets its font properties
        /// and applies the \deff font.
        /// </summary>
        private CharFormat defaultCharFormat;
        private ParagraphFormat defaultParaFormat;
        private StateStack stateStack = new StateStack();
        /// <summary>
        /// Starts with 16 slots and doubles whenever ParseColorTable commits more entries than it
        /// holds.
        /// </summary>
        private Color[] colorTable = new Color[0x10];
        /// <summary>
        /// Font number from \deff; ParseFontTable looks it up only after the table is read, so a
        /// \deff that appears after the font table does not change defaultCharFormat.
        /// </summary>
        private int defaultFontNo;
        private Font defaultFont;
        private RtfFont[] fontTable = new RtfFont[4];
        /// <summary>
        /// Set by \* and cleared after the next control word, so only the word directly after the
        /// star decides whether an unknown word's group is skipped.
        /// </summary>
        private bool skipDestIfUnknown;
        /// <summary>
        /// Fallback table of two fixed families numbered 1 and 2, used whenever no font table
        /// entries are counted.
        /// </summary>
        private static readonly RtfFont[] DefaultFontTable = new RtfFont[] { new RtfFont(1, new FontFamily("Symbol")), new RtfFont(2, new FontFamily("Courier New")) };
        /// <summary>
        /// Scratch buffer reused by every ParseTabs call; at most 99 of its 100 slots are filled.
        /// </summary>
        private Tab[] tmpTabArray = new Tab[100];

        public RtfParser(string rtfStr)
        {
            // Resets the defaults and stores the string; parsing waits for GetDocumentText.
            this.SetRtfString(rtfStr);
        }

        public RtfParser()
        {
        }

        private RtfFont[] CreateDefaultFontTable(RtfFont defaultRtfFont)
        {
            // The result has one more slot than DefaultFontTable: the given font at index 0, then
            // the fixed entries, giving three entries numbered 0, 1 and 2 when defaultFontNo is 0.
            RtfFont[] destinationArray = new RtfFont[DefaultFontTable.Length + 1];
            destinationArray[0] = defaultRtfFont;
            Array.Copy(DefaultFontTable, 0, destinationArray, 1, DefaultFontTable.Length);
            this.nFontTableEntries = destinationArray.Length;
            return destinationArray;
        }

        private bool FindFont(int fontIndex, out RtfFont rtfFont)
        {
            // Linear search that returns the first entry with a matching number, so a later
            // duplicate number is never found.
            int nEntries = this.nFontTableEntries;
            RtfFont[] fonts = this.fontTable;
            if (nEntries == 0)
            {
                nEntries = DefaultFontTable.Length;
                fonts = DefaultFontTable;
            }
            for (int i = 0; i < nEntries; i++)
            {
                if (fonts[i].fontNo == fontIndex)
                {
                    rtfFont = fonts[i];
                    return true;
                }
            }
            // On a miss the out value is marked with a null family and number -1.
            rtfFont.family = null;
            rtfFont.fontNo = -1;
            return false;
        }

        /// <summary>
        /// Parses one control word starting just after its backslash, applies it to the top state
        /// or to parsedCtrlWordsInfo, and returns the index after everything it consumed.
        /// </summary>
        private int HandleControlWord(string str, int index, StateStack stateStack, ref ParsedCtrlWordsInfo parsedCtrlWordsInfo)
        {
            ParsedControlWord cwInfo;
            RichTextState peek;
            RichTextState state2;
            index = RTFCtrlWordParser.ParseControlWord(str, index, out cwInfo);
            switch (cwInfo.cwType)
            {
                case CtrlWordType.Char:
                    peek = stateStack.Peek;
                    // Marking both the info and the state lets ParseRtfDestination split the run
                    // now and lets a closing brace later report that this group's format reverted.
                    parsedCtrlWordsInfo.charPropsChanged = true;
                    peek.charFormatChanged = true;
                    this.SetCharProperty(ref cwInfo, ref peek);
                    break;

                case CtrlWordType.Paragraph:
                    state2 = stateStack.Peek;
                    parsedCtrlWordsInfo.paraPropsChanged = true;
                    state2.paraFormatChanged = true;
                    if ((cwInfo.cwId == CtrlWordId.TabDef) || (cwInfo.cwId == CtrlWordId.TabJust))
                    {
                        // ParseTabs reads the whole run of consecutive tab words and returns the
                        // start of the first word that is not one, so that word is parsed again by
                        // the caller's loop.
                        index = this.ParseTabs(str, index, ref cwInfo, state2.paraFormat);
                        break;
                    }
                    this.SetParaProperty(ref cwInfo, ref state2);
                    break;

                case CtrlWordType.SpecialCharacter:
                    // Stops ParseControlWords so that ParseRtfDestination can append cwInfo.ch as
                    // text.
                    parsedCtrlWordsInfo.parseEnd = ParseEnd.SpecialChar;
                    parsedCtrlWordsInfo.ch = cwInfo.ch;
                    break;

                case CtrlWordType.ToggleDest:
                    if (cwInfo.cwId == CtrlWordId.Star)
                    {
                        // Returns before the reset at the end, so the flag survives until the next
                        // control word.
                        this.skipDestIfUnknown = true;
                        return index;
                    }
                    break;

                case CtrlWordType.Destination:
                    if (cwInfo.cwId == CtrlWordId.Ud)
                    {
                        parsedCtrlWordsInfo.parseEnd = ParseEnd.Unicode;
                        break;
                    }
                    // Any other destination is consumed with a null dest, discarding its content
                    // up to the brace that closes its group.
                    index = this.ParseRtfDestination(str, index, stateStack, null);
                    break;

                case CtrlWordType.Ignored:
                    break;

                default:
                    // Control words of other types are ignored unless a \* came directly before,
                    // in which case the enclosing group is skipped like a destination.
                    if (this.skipDestIfUnknown)
                    {
                        index = this.ParseRtfDestination(str, index, stateStack, null);
                    }
                    break;
            }
            // Consumes the star flag for every word except \* itself.
            this.skipDestIfUnknown = false;
            return index;
        }

        /// <summary>
        /// Reads colour entries from just after \colortbl and returns the index of the table's
        /// closing brace, leaving that brace for the header loop.
        /// </summary>
        private int ParseColorTable(string str, int index)
        {
            // Components accumulate across \red, \green and \blue until a ';' commits them.
            int red = 0;
            int green = 0;
            int blue = 0;
            this.nColorTableEntries = 0;
            do
            {
                ParsedControlWord cwInfo;
                if (str[index] == '\\')
                {
                    // ParseControlWord leaves index after the word, and the switch below then
                    // examines that character without reparsing.
                    index = RTFCtrlWordParser.ParseControlWord(str, index + 1, out cwInfo);
                    if (cwInfo.cwType == CtrlWordType.ColorTable)
                    {
                        switch (cwInfo.cwId)
                        {
                            case CtrlWordId.Red:
                                red = cwInfo.parameter;
                                break;

                            case CtrlWordId.Green:
                                green = cwInfo.parameter;
                                break;

                            case CtrlWordId.Blue:
                                blue = cwInfo.parameter;
                                break;
                        }
                    }
                }
                switch (str[index])
                {
                    case ';':
                    {
                        // Doubles the array when full, so the 17th entry grows it from 16 to 32
                        // slots.
                        if ((this.nColorTableEntries + 1) > this.colorTable.Length)
                        {
                            Color[] destinationArray = new Color[this.colorTable.Length * 2];
                            this.colorTable.CopyTo(destinationArray, 0);
                            this.colorTable = destinationArray;
                        }
                        // Components are reset after each commit, so a bare ';' commits
                        // Color.FromArgb(0, 0, 0); "\red255\green0\blue0;" commits pure red.
                        this.colorTable[this.nColorTableEntries++] = Color.FromArgb(red, green, blue);
                        blue = green = red = 0;
                        index++;
                        break;
                    }
                    // Left unconsumed: a backslash is parsed on the next pass, and '}' ends the
                    // loop.
                    case '\\':
                    case '}':
                        break;

                    // Spaces and other separators are skipped one character at a time.
                    default:
                        index++;
                        break;
                }
            }
            while (str[index] != '}');
            return index;
        }

        /// <summary>
        /// Consumes line breaks, braces and control words until the next plain character, the end
        /// of the string, or a control word that sets a parse end, and returns where it stopped.
        /// minStackSize is the stack depth at which the current destination began.
        /// </summary>
        private int ParseControlWords(string str, int index, StateStack stateStack, int minStackSize, out ParsedCtrlWordsInfo parsedCtrlWordsInfo)
        {
            parsedCtrlWordsInfo.parseEnd = ParseEnd.Unknown;
            parsedCtrlWordsInfo.charPropsChanged = false;
            parsedCtrlWordsInfo.paraPropsChanged = false;
            parsedCtrlWordsInfo.ch = '\0';
            bool done = false;
            do
            {
                // Running out of input leaves parseEnd Unknown, which the check after the loop
                // turns into ErroneousGroup.
                if (index >= str.Length)
                {
                    done = true;
                    continue;
                }
                char ch = str[index];
                switch (ch)
                {
                    case '\n':
                    case '\r':
                        index = this.SkipDummyChars(str, index + 1);
                        break;

                    case '{':
                        // Each opening brace pushes a copy of the current state, so formatting set
                        // inside the group is discarded when it closes.
                        stateStack.PushClone(stateStack.Peek);
                        index++;
                        break;

                    case '}':
                        // A '}' that would pop below the destination's own level closes the
                        // destination itself: it is left unconsumed and reported as
                        // ErroneousGroup, so the caller that owns that level handles it.
                        if (stateStack.Size <= minStackSize)
                        {
                            parsedCtrlWordsInfo.parseEnd = ParseEnd.ErroneousGroup;
                            continue;
                        }
                        // The popped state's flags are reported because popping restores the outer
                        // formats, so the output runs must follow that change; these assignments
                        // replace any flags set earlier in this call.
                        parsedCtrlWordsInfo.charPropsChanged = stateStack.Peek.charFormatChanged;
                        parsedCtrlWordsInfo.paraPropsChanged = stateStack.Peek.paraFormatChanged;
                        stateStack.Pop();
                        index++;
                        break;

                    case '\\':
                        // HandleControlWord may set parseEnd, which stops the loop at its
                        // condition.
                        index = this.HandleControlWord(str, index + 1, stateStack, ref parsedCtrlWordsInfo);
                        break;

                    default:
                    {
                        // Any other character starts plain text.
                        done = true;
                        continue;
                    }
                }
                continue;
            }
            while (!done && (parsedCtrlWordsInfo.parseEnd == ParseEnd.Unknown));
            // If no control word chose the outcome, the result is plain text when characters
            // remain and ErroneousGroup at the end of input.
            if (parsedCtrlWordsInfo.parseEnd == ParseEnd.Unknown)
            {
                if (index < str.Length)
                {
                    parsedCtrlWordsInfo.parseEnd = ParseEnd.PlainChars;
                }
                else
                {
                    parsedCtrlWordsInfo.parseEnd = ParseEnd.ErroneousGroup;
                }
            }
            return index;
        }

        /// <summary>
        /// Reads entries from just after \fonttbl up to the table's closing brace, which it leaves
        /// unconsumed.
        /// </summary>
        private int ParseFontTable(string str, int index)
        {
            // Restarting the count means entries from CreateDefaultFontTable are no longer counted
            // and are overwritten as document entries are read.
            this.nFontTableEntries = 0;
            while (str[index] != '}')
            {
                index = this.ParseFontTableEntry(str, index);
            }
            // Once the table is known, the default character format takes the family of the \deff
            // font if that number was found; otherwise its font properties stay reset.
            this.defaultCharFormat.ResetFontProperties();
            RtfFont rtfFont;
            if ((this.defaultFontNo >= 0) && this.FindFont(this.defaultFontNo, out rtfFont))
            {
                this.defaultCharFormat.FontFamily = rtfFont.family;
            }
            return index;
        }

        /// <summary>
        /// Reads one entry, braced like "{\f1 Name;}" or bare like "\f1 Name;", and adds it to
        /// fontTable only when it yields both a font number and a family. Returns the index after
        /// the entry.
        /// </summary>
        private int ParseFontTableEntry(string str, int index)
        {
            bool inBraces = false;
            char ch = str[index];
            while ((ch == '\n') || (ch == '\r'))
            {
                ch = str[++index];
            }
            // A leading brace marks a braced entry, whose closing brace must also be consumed
            // here.
            if (ch == '{')
            {
                ch = str[++index];
                inBraces = true;
            }
            int fontIndex = -1;
            RtfFont font = new RtfFont();
            font.family = null;
            for (; (ch != ';') && (ch != '}'); ch = str[index])
            {
                int nameLength;
                switch (ch)
                {
                    case '{':
                    {
                        // A nested group is skipped up to the first following '}'; if there is
                        // none, index moves to the end of the string.
                        int closeBrace = str.IndexOf('}', index);
                        if (closeBrace < 0)
                        {
                            index = str.Length;
                            continue;
                        }
                        index = closeBrace + 1;
                        continue;
                    }
                    case '\\':
                    {
                        ParsedControlWord cwInfo;
                        index = RTFCtrlWordParser.ParseControlWord(str, index + 1, out cwInfo);
                        // Only \f is kept from the entry's control words; the others are parsed
                        // and ignored.
                        if ((cwInfo.cwType == CtrlWordType.Char) && (cwInfo.cwId == CtrlWordId.F))
                        {
                            fontIndex = cwInfo.parameter;
                        }
                        continue;
                    }
                    case '\n':
                    case '\r':
                        index++;
                        continue;

                    default:
                    {
                        // The name runs from here to the next '{', '}' or ';', or to the end of
                        // the string when none follows.
                        nameLength = str.IndexOfAny(fontNameEnders, index);
                        if (nameLength >= 0)
                        {
                            nameLength -= index;
                        }
                        else
                        {
                            nameLength = str.Length - index;
                        }
                        string familyName = str.Substring(index, nameLength);
                        // A name that FontFamily rejects with ArgumentException leaves family as
                        // it was, so an entry whose only name fails is dropped below.
                        try
                        {
                            font.family = new FontFamily(familyName);
                        }
                        catch (ArgumentException)
                        {
                        }
                        index += nameLength;
                        continue;
                    }
                }
            }
            // Line breaks after the ';' are skipped so that a following '}' can be seen.
            if (ch == ';')
            {
                index = this.SkipDummyChars(str, index + 1);
            }
            if (str[index] == '}')
            {
                // Only a braced entry consumes the '}'; for a bare entry that brace ends the table
                // and belongs to ParseFontTable.
                if (inBraces)
                {
                    index++;
                }
            }
            if ((fontIndex >= 0) && (font.family != null))
            {
                font.fontNo = fontIndex;
                // Doubles the array when full, starting from 4 slots.
                if ((this.nFontTableEntries + 1) > this.fontTable.Length)
                {
                    RtfFont[] destinationArray = new RtfFont[this.fontTable.Length * 2];
                    this.fontTable.CopyTo(destinationArray, 0);
                    this.fontTable = destinationArray;
                }
                this.fontTable[this.nFontTableEntries++] = font;
            }
            return index;
        }

        /// <summary>
        /// Parses content until the group it starts in closes or the string ends. With a null dest
        /// the text is skipped; otherwise text is appended to dest.plainText, and character runs
        /// and paragraphs are emitted as their formats change. charCount counts the open run and
        /// paraLength the open paragraph.
        /// </summary>
        private int ParseRtfDestination(string str, int index, StateStack stateStack, RichTextData dest)
        {
            // Output starts empty for each destination parsed into dest.
            if (dest != null)
            {
                dest.Clear();
            }
            bool done = false;
            int charCount = 0;
            int paraLength = 0;
            // Both property lookups start null and are fetched from the top state the first time
            // output needs them.
            ParagraphProperties paraProps = null;
            CharProperties properties = null;
            bool paraPropsChanged = true;
            // The depth at entry marks the destination's own group; a '}' that would pop below it
            // ends this call.
            int minStackSize = stateStack.Size;
            ParsedCtrlWordsInfo parsedCtrlWordsInfo = new ParsedCtrlWordsInfo();
            do
            {
                index = this.ParseControlWords(str, index, stateStack, minStackSize, out parsedCtrlWordsInfo);
                // With no dest, text is skipped: after each batch of control words the index jumps
                // to the next backslash or brace. For example, a skip begun at stack size 3 pushes
                // and pops nested groups normally and stops at the '}' that would drop the size
                // below 3, leaving it for the outer loop to pop.
                if (dest == null)
                {
                    if (parsedCtrlWordsInfo.parseEnd != ParseEnd.ErroneousGroup)
                    {
                        int nextCtrlChar = str.IndexOfAny(richTextCtrlChars, index);
                        if (nextCtrlChar < 0)
                        {
                            index = str.Length;
                            done = true;
                        }
                        else
                        {
                            index = nextCtrlChar;
                        }
                    }
                    else
                    {
                        done = true;
                    }
                    continue;
                }
                if (properties == null)
                {
                    properties = CharPropertiesCache.GetCharProperties(stateStack.Peek.charFormat);
                }
                // A character-format change closes the current run with the properties it was
                // built with before fetching the new ones, so text before and after the change
                // lands in separate PlainBlocks.
                if (parsedCtrlWordsInfo.charPropsChanged)
                {
                    if (charCount > 0)
                    {
                        dest.AddPlainBlock(new PlainBlock(charCount, properties));
                        charCount = 0;
                    }
                    properties = CharPropertiesCache.GetCharProperties(stateStack.Peek.charFormat);
                }
                paraPropsChanged = parsedCtrlWordsInfo.paraPropsChanged;
                // Paragraph properties are fetched again only while the paragraph has no text yet,
                // so a paragraph keeps the properties that were in effect when its first character
                // arrived.
                if (((paraLength == 0) && (paraPropsChanged != false)) || (paraProps == null))
                {
                    paraProps = ParagraphPropertiesCache.GetParagraphProperties(stateStack.Peek.paraFormat);
                }
                switch (parsedCtrlWordsInfo.parseEnd)
                {
                    case ParseEnd.SpecialChar:
                    {
                        char ch = parsedCtrlWordsInfo.ch;
                        dest.plainText.Append(ch);
                        charCount++;
                        paraLength++;
                        // A paragraph-ending special character closes the paragraph, and its
                        // length includes that character.
                        if (RichTextChars.IsParagraphEnder(ch))
                        {
                            dest.AddParagraph(new Paragraph(paraLength, paraProps));
                            paraLength = 0;
                        }
                        break;
                    }
                    case ParseEnd.PlainChars:
                    {
                        // Copies plain text up to the next control character or line break, and
                        // line breaks are skipped rather than copied: "ab\r\ncd" becomes "abcd"
                        // over two iterations.
                        int blockEnd = str.IndexOfAny(plainBlockEnders, index);
                        if (blockEnd < 0)
                        {
                            int length = str.Length - index;
                            dest.plainText.Append(str, index, length);
                            charCount += length;
                            paraLength += length;
                            index += length;
                            done = true;
                        }
                        else
                        {
                            int blockLength = blockEnd - index;
                            dest.plainText.Append(str, index, blockLength);
                            charCount += blockLength;
                            paraLength += blockLength;
                            char endChar = str[blockEnd];
                            if ((endChar == '\n') || (endChar == '\r'))
                            {
                                index = this.SkipDummyChars(str, blockEnd + 1);
                            }
                            else
                            {
                                index = blockEnd;
                            }
                        }
                        break;
                    }
                    // This is either the destination's closing brace, left unconsumed, or the end
                    // of input.
                    case ParseEnd.ErroneousGroup:
                        done = true;
                        break;
                }
                continue;
            }
            while (!done);
            if (dest != null)
            {
                // Flushes the open text: first the trailing paragraph, then the trailing run using
                // the format on top of the stack now.
                if (paraLength > 0)
                {
                    dest.AddParagraph(new Paragraph(paraLength, paraProps));
                }
                if (charCount > 0)
                {
                    CharProperties charProps = CharPropertiesCache.GetCharProperties(stateStack.Peek.charFormat);
                    dest.AddPlainBlock(new PlainBlock(charCount, charProps));
                }
            }
            return index;
        }

        /// <summary>
        /// Scans the header from the start, loading the font and colour tables and document
        /// defaults, and returns the index where body parsing should begin. depth counts open groups,
        /// skipDepth is the depth of a group being skipped (int.MaxValue when none), and headerEnd is the
        /// last position known to be header.
        /// </summary>
        private int ParseRtfHeader(string str)
        {
            int depth = 0;
            int headerEnd = 0;
            int index = 0;
            bool afterStar = false;
            int skipDepth = int.MaxValue;
            bool headerDone;
            do
            {
                headerDone = false;
                ParsedControlWord cwInfo;
                if (index >= str.Length)
                {
                    return str.Length;
                }
                char ch = str[index];
                switch (ch)
                {
                    case '\n':
                    case '\r':
                        index++;
                        break;

                    // headerEnd is not moved past an opening brace, so if the body starts inside
                    // this group, the body parse reads the brace again and pushes its state.
                    case '{':
                        depth++;
                        index++;
                        break;

                    // A '}' at depth 0 ends the header and is left for the body parse.
                    case '}':
                        if (depth > 0)
                        {
                            depth--;
                            index++;
                            // Leaving a skipped group: depth falls below the level recorded when
                            // skipping began, so a skipDepth of 2 clears when its group's '}'
                            // brings depth to 1.
                            if (depth < skipDepth)
                            {
                                skipDepth = int.MaxValue;
                            }
                        }
                        else
                        {
                            headerDone = true;
                        }
                        headerEnd = index;
                        break;

                    case '\\':
                        index = RTFCtrlWordParser.ParseControlWord(str, index + 1, out cwInfo);
                        // Inside a skipped group, control words are consumed without effect.
                        if (depth >= skipDepth)
                        {
                            headerEnd = index;
                            break;
                        }
                        switch (cwInfo.cwType)
                        {
                            case CtrlWordType.Destination:
                                switch (cwInfo.cwId)
                                {
                                    // Each table parser returns at the table's closing brace,
                                    // which the next pass treats as an ordinary '}' that
                                    // decrements depth.
                                    case CtrlWordId.Fonttbl:
                                        index = this.ParseFontTable(str, index);
                                        headerEnd = index;
                                        break;

                                    case CtrlWordId.Colortbl:
                                        index = this.ParseColorTable(str, index);
                                        headerEnd = index;
                                        break;

                                    case CtrlWordId.Aftnettbl:
                                    case CtrlWordId.Aftncontnotice:
                                    case CtrlWordId.Ftncontnotice:
                                    case CtrlWordId.Themedata:
                                        // These destinations are skipped by recording the current
                                        // depth; everything until their group closes is ignored.
                                        skipDepth = depth;
                                        break;

                                    default:
                                        // Any other destination belongs to the body; headerEnd
                                        // still points before it, so the body parse reads it
                                        // again.
                                        headerDone = true;
                                        break;
                                }
                                break;

                            case CtrlWordType.ToggleDest:
                                if (cwInfo.cwId == CtrlWordId.Star)
                                {
                                    // continue skips the reset of afterStar at the loop end, so the
                                    // star carries over to the next control word.
                                    afterStar = true;
                                    continue;
                                }
                                // A toggle word other than \* marks the start of the body.
                                headerDone = true;
                                break;

                            case CtrlWordType.DocAttr:
                                switch (cwInfo.cwId)
                                {
                                    case CtrlWordId.Deff:
                                        this.defaultFontNo = cwInfo.parameter;
                                        break;

                                    case CtrlWordId.DefTabSz:
                                        // Twips to points: \deftab720 gives 36.
                                        this.defaultTabWidth = ((float) cwInfo.parameter) / 20f;
                                        break;

                                    case CtrlWordId.Widowctrl:
                                        // This only turns orphan control on in the default
                                        // paragraph format; nothing here turns it off.
                                        this.defaultParaFormat.OrphanControl = true;
                                        break;
                                }
                                headerEnd = index;
                                break;

                            case CtrlWordType.Info:
                                headerEnd = index;
                                break;

                            // Unknown words are passed over, and after \* their whole group is
                            // skipped.
                            case CtrlWordType.Unknown:
                                headerEnd = index;
                                if (afterStar)
                                {
                                    skipDepth = depth;
                                }
                                break;

                            // Character, paragraph and any other word types mean body content has
                            // begun.
                            default:
                                headerDone = true;
                                break;
                        }
                        break;

                    default:
                        // Plain text outside a skipped group starts the body; inside one, the scan
                        // jumps to the next backslash or brace.
                        if (depth < skipDepth)
                        {
                            headerDone = true;
                        }
                        else
                        {
                            int nextCtrlChar = str.IndexOfAny(richTextCtrlChars, index);
                            if (nextCtrlChar < 0)
                            {
                                return str.Length;
                            }
                            index = nextCtrlChar;
                        }
                        break;
                }
                afterStar = false;
            }
            while (!headerDone);
            // Returns the last position known to be header, so the word or text that ended the
            // header is parsed again as body.
            return headerEnd;
        }

        /// <summary>
        /// The header is parsed first because it fills the default formats and the font and colour
        /// tables that the body reads. The stack is then reset to a single state built from those
        /// defaults, and the body is parsed into documentText.
        /// </summary>
        private void ParseRtfString()
        {
            if (this.rtfStr != null)
            {
                int index = this.ParseRtfHeader(this.rtfStr);
                this.stateStack.Clear();
                this.stateStack.PushClone(this.defaultCharFormat, this.defaultParaFormat);
                this.ParseRtfDestination(this.rtfStr, index, this.stateStack, this.documentText);
            }
        }

        /// <summary>
        /// Reads a run of consecutive TabDef and TabJust words, starting with ctrlWord whose
        /// parameter is already parsed, and stores them as the paragraph's Tabs. Returns the start
        /// of the word that ended the run, so the caller parses that word again.
        /// </summary>
        private int ParseTabs(string str, int index, ref ParsedControlWord ctrlWord, ParagraphFormat paraFormat)
        {
            int tabCount = 0;
            Tab[] tmpTabArray = this.tmpTabArray;
            Justification justification = Justification.Left;
            int wordStart;
            do
            {
                wordStart = index;
                // Entries beyond 99 are read but dropped, which keeps the count inside the
                // 100-slot buffer.
                if (tabCount < 0x63)
                {
                    // A TabJust word sets the justification for the next TabDef only, which then
                    // resets it to Left.
                    if (ctrlWord.cwId == CtrlWordId.TabJust)
                    {
                        justification = (Justification) ctrlWord.parameter;
                    }
                    if (ctrlWord.cwId == CtrlWordId.TabDef)
                    {
                        // The position is converted from twips to points, so a parameter of 1440
                        // gives a tab at 72.
                        tmpTabArray[tabCount++] = new Tab(((float) ctrlWord.parameter) / 20f, justification);
                        justification = Justification.Left;
                    }
                }
                index = this.SkipDummyChars(str, index);
                // Anything other than a backslash ends the run; ctrlWord's type is overwritten to
                // stop the loop.
                if (str[index] != '\\')
                {
                    ctrlWord.cwType = CtrlWordType.Unknown;
                }
                else
                {
                    index++;
                    index = RTFCtrlWordParser.ParseControlWord(str, index, out ctrlWord);
                }
            }
            while ((ctrlWord.cwType == CtrlWordType.Paragraph) && ((ctrlWord.cwId == CtrlWordId.TabDef) || (ctrlWord.cwId == CtrlWordId.TabJust)));
            // Replaces any earlier tab set on this paragraph format with this run's tabs.
            paraFormat.Tabs = new Tabs(tmpTabArray, tabCount);
            return wordStart;
        }

        /// <summary>
        /// Parses on the first call only; later calls return the same RichTextData until
        /// SetRtfString is called again.
        /// </summary>
        public RichTextData GetDocumentText()
        {
            if (!this.strParsed)
            {
                this.ParseRtfString();
                this.strParsed = true;
            }
            // Input that produced no paragraphs or no runs still yields one zero-length paragraph
            // and one zero-length run with default properties.
            if (this.documentText.nParagraphs == 0)
            {
                this.documentText.AddParagraph(new Paragraph(0, ParagraphProperties.Default));
            }
            if (this.documentText.nPlainBlocks == 0)
            {
                this.documentText.AddPlainBlock(new PlainBlock(0, CharProperties.Default));
            }
            return this.documentText;
        }

        /// <summary>
        /// Applies one character control word to the top state's character format; words with other
        /// ids leave it unchanged.
        /// </summary>
        private void SetCharProperty(ref ParsedControlWord ctrlWord, ref RichTextState state)
        {
            switch (ctrlWord.cwId)
            {
                case CtrlWordId.B:
                    // Any nonzero parameter turns bold or italic on, and zero turns it off.
                    state.charFormat.Bold = ctrlWord.parameter != 0;
                    return;

                case CtrlWordId.I:
                    state.charFormat.Italic = ctrlWord.parameter != 0;
                    return;

                case CtrlWordId.Ul:
                    state.charFormat.Underline = (Underline) ctrlWord.parameter;
                    return;

                case CtrlWordId.F:
                {
                    RtfFont rtfFont;
                    // An unknown font number resets the family instead of keeping the previous
                    // one.
                    if (this.FindFont(ctrlWord.parameter, out rtfFont))
                    {
                        state.charFormat.FontFamily = rtfFont.family;
                        return;
                    }
                    state.charFormat.ResetFontFamily();
                    return;
                }
                case CtrlWordId.Fs:
                    // Half-points to points: \fs24 gives a height of 12.
                    state.charFormat.Height = ((float) ctrlWord.parameter) / 2f;
                    return;

                case CtrlWordId.Plain:
                    // Restores the document default, including any \deff family set while reading
                    // the font table.
                    state.charFormat.Init(this.defaultCharFormat);
                    return;

                case CtrlWordId.Cf:
                    // Indexes start at 0 and must be below the number of committed colour entries;
                    // otherwise the colour is unchanged.
                    if ((ctrlWord.parameter >= 0) && (ctrlWord.parameter < this.nColorTableEntries))
                    {
                        state.charFormat.Color = this.colorTable[ctrlWord.parameter];
                    }
                    return;

                case CtrlWordId.Dn:
                    // The value is in half-points with the sign flipped: a parameter of 6 gives a
                    // YOffset of -3, while Up below gives +3.
                    state.charFormat.YOffset = ((float) -ctrlWord.parameter) / 2f;
                    return;

                case CtrlWordId.Sub:
                    state.charFormat.Script = Script.Sub;
                    return;

                case CtrlWordId.Super:
                    state.charFormat.Script = Script.Super;
                    return;

                case CtrlWordId.Nosupersub:
                    state.charFormat.Script = Script.None;
                    return;

                case CtrlWordId.Up:
                    state.charFormat.YOffset = ((float) ctrlWord.parameter) / 2f;
                    return;

                case CtrlWordId.Fsmilli:
                    // Scales the current height: a height of 12 with a parameter of 50 gives 6.
                    state.charFormat.Height = state.charFormat.Height * ctrlWord.parameter / 100f;
                    return;
            }
        }

        /// <summary>
        /// Applies one paragraph control word to the top state's paragraph format. Indents and
        /// spacing arrive in twips and are divided by 20, so \li720 gives a left indent of 36.
        /// </summary>
        private void SetParaProperty(ref ParsedControlWord ctrlWord, ref RichTextState state)
        {
            switch (ctrlWord.cwId)
            {
                case CtrlWordId.Q:
                    state.paraFormat.Justification = (Justification) ctrlWord.parameter;
                    return;

                case CtrlWordId.Fi:
                    state.paraFormat.FirstLineLeftIndent = ((float) ctrlWord.parameter) / 20f;
                    return;

                case CtrlWordId.Li:
                    state.paraFormat.LeftIndent = ((float) ctrlWord.parameter) / 20f;
                    return;

                case CtrlWordId.Ri:
                    state.paraFormat.RightIndent = ((float) ctrlWord.parameter) / 20f;
                    return;

                case CtrlWordId.Sb:
                    state.paraFormat.SpaceBefore = ((float) ctrlWord.parameter) / 20f;
                    return;

                case CtrlWordId.Sa:
                    state.paraFormat.SpaceAfter = ((float) ctrlWord.parameter) / 20f;
                    return;

                case CtrlWordId.Sl:
                    // A parameter of exactly 0x3e8 sets LineSpacing to 0 instead of the 50 that
                    // the division would give.
                    if (ctrlWord.parameter == 0x3e8)
                    {
                        state.paraFormat.LineSpacing = 0f;
                        return;
                    }
                    state.paraFormat.LineSpacing = ((float) ctrlWord.parameter) / 20f;
                    return;

                case CtrlWordId.Pard:
                    // Resets to the document's default paragraph format, including orphan control
                    // set in the header.
                    state.paraFormat.Init(this.defaultParaFormat);
                    return;

                case CtrlWordId.Widctlpar:
                    state.paraFormat.OrphanControl = ctrlWord.parameter != 0;
                    return;

                case CtrlWordId.Keep:
                    state.paraFormat.KeepTogether = true;
                    return;

                case CtrlWordId.Keepn:
                    state.paraFormat.KeepWithNext = true;
                    return;

                case CtrlWordId.Shading:
                    // Divided by 100, so 5000 becomes 50.
                    state.paraFormat.PatternShading = ((float) ctrlWord.parameter) / 100f;
                    return;

                case CtrlWordId.Cfpat:
                    // Uses the same bounds rule as \cf: an out-of-range colour index leaves the
                    // pattern colour unchanged.
                    if ((ctrlWord.parameter >= 0) && (ctrlWord.parameter < this.nColorTableEntries))
                    {
                        state.paraFormat.PatternColor = this.colorTable[ctrlWord.parameter];
                    }
                    return;

                case CtrlWordId.Cbpat:
                    if ((ctrlWord.parameter >= 0) && (ctrlWord.parameter < this.nColorTableEntries))
                    {
                        state.paraFormat.PatternBkColor = this.colorTable[ctrlWord.parameter];
                    }
                    return;
            }
        }

        /// <summary>
        /// Discards the previous result and resets every per-document value before the next parse;
        /// the font and colour tables are emptied by resetting their counts, not their arrays.
        /// </summary>
        public void SetRtfString(string rtfStr)
        {
            this.rtfStr = rtfStr;
            this.strParsed = false;
            this.documentText = new RichTextData(false);
            this.defaultFontNo = 0;
            this.defaultTabWidth = 36f;
            // With a DefaultFont, the default format comes from that font and the font table
            // starts as that font numbered 0, followed by the two fixed entries; without one, a
            // zero count makes FindFont use DefaultFontTable.
            if (this.defaultFont != null)
            {
                this.defaultCharFormat = new CharFormat(this.defaultFont);
                this.fontTable = this.CreateDefaultFontTable(new RtfFont(this.defaultFontNo, this.defaultFont.FontFamily));
            }
            else
            {
                this.defaultCharFormat = new CharFormat();
                this.nFontTableEntries = 0;
            }
            this.defaultParaFormat = new ParagraphFormat();
            this.stateStack.Clear();
            this.nColorTableEntries = 0;
        }

        /// <summary>
        /// Returns the first index at or after index that is not CR or LF, or str.Length when the
        /// rest of the string is all line breaks.
        /// </summary>
        private int SkipDummyChars(string str, int index)
        {
            if (index >= str.Length)
            {
                return index;
            }
            for (char ch = str[index]; (ch == '\n') || (ch == '\r'); ch = str[index])
            {
                index++;
                if (index >= str.Length)
                {
                    return index;
                }
            }
            return index;
        }

        /// <summary>
        /// Setting a font rebuilds the default character format and the font table using the
        /// current defaultFontNo, while setting null changes neither. It does not clear strParsed,
        /// so it only affects a parse that has not happened yet.
        /// </summary>
        public Font DefaultFont
        {
            get
            {
                return this.defaultFont;
            }
            set
            {
                this.defaultFont = value;
                if (this.defaultFont != null)
                {
                    this.defaultCharFormat = new CharFormat(this.defaultFont);
                    this.fontTable = this.CreateDefaultFontTable(new RtfFont(this.defaultFontNo, value.FontFamily));
                }
            }
        }
    }
}
