/*
 * Maintains a rich-text document made of a character buffer and two run lists laid over it: plain
 * blocks that carry character properties and paragraphs that carry paragraph properties. Each run
 * stores only its length, so a position is found by summing lengths from a shared cursor. Edits go
 * through Replace and Delete, which first change the buffer and the runs and then, through
 * OnCharsInserted and OnCharsDeleted, shift the weakly tracked ranges (including the selection)
 * and tell the affected layout area. Areas lay out successive slices of the text, and two markers
 * record the first area whose layout or cached start index is stale, so GetAreaStartIndex
 * recomputes only what it needs. One metrics graphics is shared by reference count: graphics
 * supplied by an area are used first, and otherwise one is created from the provider and disposed
 * when its last user releases it.
 */
#pragma warning disable 618,612
using System;
using System.Collections.Generic;
using f = GaltaVan.Drawing;
using d = GaltaVan.Drawing;
namespace GaltaVan.UI.RichTexts
{
    public class RichTextCore: IDisposable
    {
        /// <summary>
        /// The document being edited. Assign it only through RichTextData, so that the lookup
        /// cursors and the area markers are reset along with it.
        /// </summary>
        private RichTextData richTextData;
        /// <summary>
        /// Lookup cursor shared by every GetPlainBlockAt call: the index of the block found last.
        /// Each lookup walks forward or back from here, so nearby lookups in a row cost little.
        /// </summary>
        int _currentPlainBlockIndex;
        /// <summary>
        /// Character index in plainText where the cursor block starts. It must equal the sum of
        /// nChars of all blocks before _currentPlainBlockIndex, or every later lookup is off.
        /// </summary>
        int _currentPlainBlockStrIndex;
        /// <summary>
        /// Paragraph counterpart of the plain-block cursor, moved by GetParagraphAt;
        /// _currentParagraphStrIndex holds that paragraph's start in plainText.
        /// </summary>
        int _currentParagraphIndex;
        int _currentParagraphStrIndex;
        /// <summary>
        /// Weak references to every range handed out, with the selection first. Edits can shift
        /// these ranges, and a range its caller drops can still be collected. Slots are never
        /// removed, dead targets are skipped, and the array doubles when full.
        /// </summary>
        private WeakReference[] trackedRanges = new WeakReference[16];
        private int nTrackedRanges;
        /// <summary>
        /// Created in each constructor and tracked like any other range.
        /// </summary>
        private RichTextSelection selection;

        /// <summary>
        /// Fixed by the first ValidateGraphics call; every later graphics must match it.
        /// </summary>
        private f.GraphicsScale scale;
        /// <summary>
        /// Undefined until the first ValidateGraphics call, which records the graphics'
        /// ResolutionIndependentText; every later graphics must agree with it.
        /// </summary>
        private GaltaVan.Util.BooleanEx resolutionIndependent;

        /// <summary>
        /// Areas in text order, each laying out the characters after the previous area's. An area's
        /// slot here is used as its AreaIndex, so the two must match. The array doubles when full.
        /// </summary>
        private RichTextArea[] areas = new RichTextArea[2];
        private int nAreas;

        /// <summary>
        /// Areas from this index on need LayoutArea before their char counts can be used. The value
        /// is lowered with Math.Min when something earlier changes and raised as GetAreaStartIndex
        /// lays areas out.
        /// </summary>
        private int firstInvalidLayoutArea;
        /// <summary>
        /// Areas from this index on hold a stale cachedStartIndex. This marker may lie past
        /// firstInvalidLayoutArea, because a start index needs only the counts of the areas before
        /// it.
        /// </summary>
        private int firstInvalidStartIndexArea;

        private f.IMetricsGraphicsProvider metricsGraphicsProvider;
        /// <summary>
        /// Graphics supplied through AddAreaMetricsGraphics. While it is set, GetMetricsGraphics
        /// hands it out instead of creating one, and this class never disposes it.
        /// </summary>
        private f.HybridGraphics areaMetricsGraphics;
        /// <summary>
        /// Graphics created from metricsGraphicsProvider. It is owned here and disposed when the
        /// last user releases it.
        /// </summary>
        private f.HybridGraphics createdMetricsGraphics;
        /// <summary>
        /// Number of AddAreaMetricsGraphics calls not yet removed, all made with the same instance.
        /// </summary>
        private int areaMetricsGraphicsCount;
        /// <summary>
        /// Number of GetMetricsGraphics calls not yet matched by ReleaseMetricsGraphics.
        /// </summary>
        private int metricsGraphicsUseCount;

        public RichTextCore()
        {
            // The selection is built and tracked before any data is assigned, so it is the first
            // tracked range and moves with every later edit.
            selection = new RichTextSelection(this);
            AddTrackedRange(selection);
            RichTextData = new RichTextData(true);
        }

        public RichTextCore(RichTextData richTextData)
        {
            selection = new RichTextSelection(this);
            AddTrackedRange(selection);
            RichTextData = richTextData;
        }

        public RichTextData RichTextData
        {
            get { return richTextData; }
            set
            {
                richTextData = value;

                // The current plainblock and paragraph are of course invalid now

                _currentPlainBlockIndex = 0;
                _currentPlainBlockStrIndex = 0;
                _currentParagraphIndex = 0;
                _currentParagraphStrIndex = 0;

                // The layout of the areas must also be recalculated.
                firstInvalidLayoutArea = 0;
                firstInvalidStartIndexArea = 0;

                // Each area gets the new data. With both markers at 0, the next GetAreaStartIndex
                // call lays out and places all areas again from the first one.
                for (int i = 0; i < nAreas; i++)
                    areas[i].RichTextData = richTextData;
            }
        }

        public RichTextSelection Selection
        {
            get { return selection; }
        }

        public f.IMetricsGraphicsProvider MetricsGraphicsProvider
        {
            get { return metricsGraphicsProvider; }
            set { metricsGraphicsProvider = value; }
        }

        /// <summary>
        /// Pins the drawing scale to the first graphics seen and checks every later graphics
        /// against it. In pixel units the scale is DPI over page scale, so DpiX 96 with PageScale 2
        /// gives GraphicsScale.FromPixel(48); other units keep the page scale and unit as they are.
        /// A change in scale or in ResolutionIndependentText throws InvalidOperationException. The
        /// method returns the pinned scale.
        /// </summary>
        internal f.GraphicsScale ValidateGraphics(f.HybridGraphics g)
        {
            if (!scale.IsDefined)
            {
                float pageScale = g.PageScale;
                System.Drawing.GraphicsUnit pageUnit = g.PageUnit;
                if (pageUnit == System.Drawing.GraphicsUnit.Pixel)
                    scale = GaltaVan.Drawing.GraphicsScale.FromPixel(g.DpiX / g.PageScale);
                else
                    scale = GaltaVan.Drawing.GraphicsScale.From(pageScale, pageUnit);
            }
            else
            {
                float newPageScale = g.PageScale;
                System.Drawing.GraphicsUnit newPageUnit = g.PageUnit;

                if (newPageUnit == System.Drawing.GraphicsUnit.Pixel)
                {
                    if (!scale.IsPixel || scale.Dpi != (g.DpiY / g.PageScale))
                        throw new InvalidOperationException("Scale of Graphics is not allowed to change.");
                }
                else if (scale.Unit != newPageUnit || scale.ScalingFactor != newPageScale)
                    throw new InvalidOperationException("Scale of Graphics is not allowed to change.");
            }

            if (resolutionIndependent.IsDefined)
            {
                if (resolutionIndependent != g.ResolutionIndependentText)
                    throw new InvalidOperationException("Cannot change resolution dependence in Graphics.");
            }
            else
                resolutionIndependent = g.ResolutionIndependentText;

            return scale;
        }

        public GaltaVan.Drawing.GraphicsScale Scale
        {
            get { return scale; }
        }

        /// <summary>
        /// Every call must be paired with ReleaseMetricsGraphics, passing back the object returned.
        /// Area-supplied graphics come first. Otherwise one instance is created on the first call
        /// and shared by nested users, so two nested calls get the same object and it is disposed
        /// only after the second release.
        /// </summary>
        internal f.HybridGraphics GetMetricsGraphics()
        {
            metricsGraphicsUseCount++;
            if (areaMetricsGraphics != null)
                return areaMetricsGraphics;
            if (createdMetricsGraphics == null)
                createdMetricsGraphics = metricsGraphicsProvider.CreateMetricsGraphics();
            return createdMetricsGraphics;
        }

        /// <summary>
        /// Checks that a use is outstanding and that the object matches what GetMetricsGraphics
        /// hands out now, then lowers the count. At zero a created graphics is disposed and
        /// cleared, so the next Get creates a new one; area graphics are left to whoever supplied
        /// them.
        /// </summary>
        internal void ReleaseMetricsGraphics(f.HybridGraphics metricsGraphics)
        {
            if (metricsGraphicsUseCount == 0)
                throw new InvalidOperationException("Use count error while releasing metrics graphics.");
            if (areaMetricsGraphics != null)
            {
                if (metricsGraphics != areaMetricsGraphics)
                    throw new InvalidOperationException("Illegal graphics released.");
            }
            else
            {
                if (createdMetricsGraphics != null && metricsGraphics != createdMetricsGraphics)
                    throw new InvalidOperationException("Illegal graphics released.");
            }
            metricsGraphicsUseCount--;
            if (metricsGraphicsUseCount == 0 && createdMetricsGraphics != null)
            {
                createdMetricsGraphics.Dispose();
                createdMetricsGraphics = null;
            }
        }

        /// <summary>
        /// Areas register one shared graphics: repeat calls must pass the same instance and are
        /// counted. The first one is refused while a created graphics is in use, because its users
        /// would then release an object that no longer matches.
        /// </summary>
        internal void AddAreaMetricsGraphics(f.HybridGraphics value)
        {
            if (value == null)
                throw new ArgumentNullException();
            if (areaMetricsGraphicsCount == 0)
            {
                if (metricsGraphicsUseCount > 0)
                    throw new InvalidOperationException("Cannot provide new metrics graphics while another one is in use.");
                areaMetricsGraphics = value;
            }
            else
            {
                if (value != areaMetricsGraphics)
                    throw new InvalidOperationException("Cannot provide a new area graphics");
            }
            areaMetricsGraphicsCount++;
        }

        /// <summary>
        /// Undoes one AddAreaMetricsGraphics call; after the last removal, GetMetricsGraphics falls
        /// back to the provider. A mismatched or unbalanced call throws InvalidOperationException.
        /// </summary>
        internal void RemoveAreaMetricsGraphics(f.HybridGraphics value)
        {
            if (value == null)
                throw new ArgumentNullException();
            if (areaMetricsGraphicsCount == 0 || value != areaMetricsGraphics)
                throw new InvalidOperationException();
            areaMetricsGraphicsCount--;
            if (areaMetricsGraphicsCount == 0)
                areaMetricsGraphics = null;
        }

        /// <summary>
        /// Appends an area and returns its slot, which is the value its AreaIndex must report.
        /// Lowering both markers to that slot makes the next GetAreaStartIndex place the area. For
        /// example, with two areas and both markers at 2, the third area gets slot 2 and both
        /// markers stay at 2.
        /// </summary>
        internal int AddArea(RichTextArea richTextArea)
        {
            if (nAreas >= areas.Length)
            {
                RichTextArea[] tmp = new RichTextArea[areas.Length * 2];
                areas.CopyTo(tmp, 0);
                areas = tmp;
            }
            areas[nAreas++] = richTextArea;
            firstInvalidLayoutArea = Math.Min(firstInvalidLayoutArea, nAreas - 1);
            firstInvalidStartIndexArea = Math.Min(firstInvalidStartIndexArea, nAreas - 1);
            return nAreas - 1;
        }

        /// <summary>
        /// Registers a range weakly; this is used for the selection and for every range from
        /// GetRange.
        /// </summary>
        private void AddTrackedRange(RichTextRange range)
        {
            if (nTrackedRanges >= trackedRanges.Length)
            {
                WeakReference[] tmp = new WeakReference[trackedRanges.Length * 2];
                trackedRanges.CopyTo(tmp, 0);
                trackedRanges = tmp;
            }
            trackedRanges[nTrackedRanges++] = new WeakReference(range);

        }

        /// <summary>
        /// The new range is tracked weakly, so it keeps moving with edits only while the caller
        /// holds a reference to it.
        /// </summary>
        public RichTextRange GetRange(int start, int end)
        {
            RichTextRange range = new RichTextRange(this, start, end);
            AddTrackedRange(range);
            return range;
        }

        /// <summary>
        /// Builds a new CharFormat from CharProperties.Default on each read.
        /// </summary>
        public static CharFormat DefaultCharFormat
        {
            get { return new CharFormat(CharProperties.Default, false); }
        }

        public static ParagraphFormat DefaultParagraphFormat
        {
            get { return new ParagraphFormat(ParagraphProperties.Default, false); }
        }

        public int TextLength
        {
            get { return richTextData.plainText.Length; }
        }

        /// <summary>
        /// Finds the plain block at strIndex and moves the shared cursor there as a side effect. On
        /// a boundary, end picks the side: First gives the block starting there, Last the block
        /// ending there. With blocks of 3 and 4 chars, index 3 gives block 1 (start 3) for First
        /// and block 0 (start 0) for Last. Index 7, the text end, gives null with start 7 and index
        /// 2 for First, and block 1 for Last. Index 8 throws ArgumentOutOfRangeException.
        /// </summary>
        internal PlainBlock GetPlainBlockAt(int strIndex, BlockEnd end, out int plainBlockStrStartIndex, out int plainBlockIndex)
        {
            PlainBlock plainBlock;
            // Forward walk: skip blocks whose end is at or before strIndex.
            if (strIndex >= _currentPlainBlockStrIndex)
            {
                plainBlock = richTextData.plainBlocks[_currentPlainBlockIndex];
                while (strIndex >= _currentPlainBlockStrIndex + plainBlock.nChars)
                {
                    if (_currentPlainBlockIndex + 1 < richTextData.nPlainBlocks)
                    {
                        _currentPlainBlockStrIndex += plainBlock.nChars;
                        _currentPlainBlockIndex++;
                        plainBlock = richTextData.plainBlocks[_currentPlainBlockIndex];
                    }
                    else
                    {
                        // Past the last block only the exact text end is accepted. For First there
                        // is no block to the right, so null comes back with the start and slot a
                        // new block would take. Index 0 with no characters still returns the
                        // existing block.
                        if (strIndex == (_currentPlainBlockStrIndex + plainBlock.nChars))
                        {
                            if (end == BlockEnd.Last || strIndex == 0)
                            {
                                plainBlockStrStartIndex = _currentPlainBlockStrIndex;
                                plainBlockIndex = _currentPlainBlockIndex;
                                return plainBlock;
                            }
                            else
                            {
                                plainBlockStrStartIndex = _currentPlainBlockStrIndex + plainBlock.nChars;
                                plainBlockIndex = _currentPlainBlockIndex + 1;
                                return null;
                            }
                        }
                        else
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
            else
            {
                // Backward walk: step back until the cursor block starts at or before strIndex. A
                // negative index runs past block 0 and throws.
                do
                {
                    if (_currentPlainBlockIndex > 0)
                    {
                        _currentPlainBlockIndex--;
                        plainBlock = richTextData.plainBlocks[_currentPlainBlockIndex];
                        _currentPlainBlockStrIndex -= plainBlock.nChars;
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException();
                    }
                }
                while (strIndex < _currentPlainBlockStrIndex);
            }
            // Inside a block, or on a boundary with First, the cursor block is the answer. On a
            // boundary with Last, the block ending here is the previous one, so the cursor moves
            // back one. At index 0 there is no previous block, and null comes back with 0 and 0.
            if (strIndex > _currentPlainBlockStrIndex || end == BlockEnd.First)
            {
                plainBlockStrStartIndex = _currentPlainBlockStrIndex;
                plainBlockIndex = _currentPlainBlockIndex;
                return plainBlock;
            }
            else if (_currentPlainBlockIndex > 0)
            {
                _currentPlainBlockIndex--;
                plainBlock = richTextData.plainBlocks[_currentPlainBlockIndex];
                _currentPlainBlockStrIndex -= plainBlock.nChars;
                plainBlockStrStartIndex = _currentPlainBlockStrIndex;
                plainBlockIndex = _currentPlainBlockIndex;
                return plainBlock;
            }
            else
            {
                plainBlockStrStartIndex = 0;
                plainBlockIndex = 0;
                return null;
            }
        }

        internal PlainBlock GetPlainBlockAt(int strIndex, BlockEnd end, out int plainBlockStrStartIndex)
        {
            int plainBlockIndex;
            return GetPlainBlockAt(strIndex, end, out plainBlockStrStartIndex, out plainBlockIndex);
        }

        /// <summary>
        /// Short form that resolves a boundary to the block starting at strIndex.
        /// </summary>
        internal PlainBlock GetPlainBlockAt(int strIndex, out int plainBlockStartIndex)
        {
            int plainBlockIndex;
            return GetPlainBlockAt(strIndex, BlockEnd.First, out plainBlockStartIndex, out plainBlockIndex);
        }

        /// <summary>
        /// Removes the block that starts at or contains strIndex; InternalDelete calls it only when
        /// that block starts exactly at strIndex.
        /// </summary>
        private void DeletePlainBlockAt(int strIndex)
        {
            int plainBlockStrStartIndex;
            int plainBlockIndex;
            GetPlainBlockAt(strIndex, BlockEnd.First, out plainBlockStrStartIndex, out plainBlockIndex);
            richTextData.DeletePlainBlock(plainBlockIndex);
        }

        /// <summary>
        /// Paragraph counterpart of GetPlainBlockAt, with the same shared-cursor walk but no end
        /// choice: on a boundary, the paragraph starting there is returned. At the text end, a last
        /// character that is a paragraph ender means an empty paragraph is still to come, so null
        /// comes back with the index and start that paragraph would have. Otherwise the last
        /// paragraph, which has no ender yet, is returned.
        /// </summary>
        internal Paragraph GetParagraphAt(int strIndex, out int paragraphStrStartIndex, out int paragraphIndex)
        {
            Paragraph paragraph;
            if (strIndex >= _currentParagraphStrIndex)
            {
                paragraph = richTextData.paragraphs[_currentParagraphIndex];
                while (strIndex >= _currentParagraphStrIndex + paragraph.nChars)
                {
                    if (_currentParagraphIndex + 1 < richTextData.nParagraphs)
                    {
                        _currentParagraphStrIndex += paragraph.nChars;
                        _currentParagraphIndex++;
                        paragraph = richTextData.paragraphs[_currentParagraphIndex];
                    }
                    else
                    {
                        if (strIndex == (_currentParagraphStrIndex + paragraph.nChars))
                        {
                            int nChars = richTextData.plainText.Length;
                            if (nChars > 0
                                && RichTextChars.IsParagraphEnder(richTextData.plainText[nChars - 1]))
                            {
                                paragraphIndex = _currentParagraphIndex + 1;
                                paragraphStrStartIndex = _currentParagraphStrIndex + paragraph.nChars;
                                return null;
                            }
                            else
                            {
                                paragraphStrStartIndex = _currentParagraphStrIndex;
                                paragraphIndex = _currentParagraphIndex;
                                return paragraph;
                            }
                        }
                        else
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
            else
            {
                // Backward walk, one paragraph at a time, until the cursor paragraph starts at or
                // before strIndex.
                do
                {
                    if (_currentParagraphIndex > 0)
                    {
                        _currentParagraphIndex--;
                        paragraph = richTextData.paragraphs[_currentParagraphIndex];
                        _currentParagraphStrIndex -= paragraph.nChars;
                    }
                    else
                    {
                        paragraph = richTextData.paragraphs[_currentParagraphIndex];
                        if (strIndex == _currentParagraphStrIndex + paragraph.nChars)
                        {
                            paragraphStrStartIndex = _currentParagraphStrIndex;
                            paragraphIndex = _currentParagraphIndex;
                            return paragraph;
                        }
                        else
                            throw new ArgumentOutOfRangeException();
                    }
                }
                while (strIndex < _currentParagraphStrIndex);
            }
            paragraphStrStartIndex = _currentParagraphStrIndex;
            paragraphIndex = _currentParagraphIndex;
            return paragraph;
        }

        internal Paragraph GetParagraphAt(int strIndex, out int paragraphStrStartIndex)
        {
            int paragraphIndex;
            return GetParagraphAt(strIndex, out paragraphStrStartIndex, out paragraphIndex);
        }

        /// <summary>
        /// Removes the paragraph that starts at or contains strIndex; InternalDelete calls it only
        /// when that paragraph starts exactly at strIndex.
        /// </summary>
        private void DeleteParagraphAt(int strIndex)
        {
            int paragraphStrStartIndex;
            int paragraphIndex;
            GetParagraphAt(strIndex, out paragraphStrStartIndex, out paragraphIndex);

            richTextData.DeleteParagraph(paragraphIndex);
        }

        /// <summary>
        /// Returns the first character index of area, computing start indices lazily from the char
        /// counts of earlier areas. With updateLayout, every earlier area is laid out first (the
        /// area itself is not), so their counts are current. Without it, the cached counts are
        /// summed as they stand. Throws ArgumentException if area is not in the list.
        /// </summary>
        internal int GetAreaStartIndex(RichTextArea area, bool updateLayout)
        {
            if (updateLayout)
            {
                int startIndex;
                // Every area before this one is already laid out, so at most its start needs
                // computing. That is done only when it is exactly the first stale start.
                if (area.AreaIndex <= firstInvalidLayoutArea)
                {
                    if (firstInvalidStartIndexArea == area.AreaIndex)
                    {
                        if (firstInvalidStartIndexArea > 0)
                        {
                            RichTextArea prevArea = areas[firstInvalidStartIndexArea - 1];
                            startIndex = prevArea.cachedStartIndex + prevArea.AreaCharCount;
                        }
                        else
                            startIndex = 0;
                        area.cachedStartIndex = startIndex;
                        firstInvalidStartIndexArea = area.AreaIndex + 1;
                    }
                    return area.cachedStartIndex;
                }
                // Otherwise, lay out from the first stale area up to, but not including, the
                // target. Each area gets its start along the way, and the layout marker moves past
                // it.
                if (firstInvalidLayoutArea > 0)
                {
                    RichTextArea prevArea = areas[firstInvalidLayoutArea - 1];
                    startIndex = prevArea.cachedStartIndex + prevArea.AreaCharCount;
                }
                else
                    startIndex = 0;

                for (int i = firstInvalidLayoutArea; i < nAreas; i++)
                {
                    RichTextArea tmpArea = areas[i];
                    tmpArea.cachedStartIndex = startIndex;
                    // Math.Max keeps a start marker that already lies further on.
                    firstInvalidStartIndexArea = Math.Max(i + 1, firstInvalidStartIndexArea);
                    if (Object.ReferenceEquals(area, tmpArea))
                    {
                        return startIndex;
                    }
                    else
                    {
                        firstInvalidLayoutArea = i + 1;
                        tmpArea.LayoutArea();
                        startIndex += tmpArea.AreaCharCount;
                    }
                }
            }
            else
            {
                // Cheap path: reuse cached starts and sum the current AreaCharCount of the stale
                // ones. With areas of 100 and 80 chars and the marker at 1, asking for area 2 sets
                // area 1 to 100 and area 2 to 180, and moves the marker to 3.
                if (area.AreaIndex < firstInvalidStartIndexArea)
                {
                    return area.cachedStartIndex;
                }
                int startIndex;
                if (firstInvalidStartIndexArea > 0)
                {
                    RichTextArea prevArea = areas[firstInvalidStartIndexArea - 1];
                    startIndex = prevArea.cachedStartIndex + prevArea.AreaCharCount;
                }
                else
                    startIndex = 0;
                for (int i = firstInvalidStartIndexArea; i < nAreas; i++)
                {
                    RichTextArea tmpArea = areas[i];
                    tmpArea.cachedStartIndex = startIndex;
                    if (Object.ReferenceEquals(area, tmpArea))
                    {
                        firstInvalidStartIndexArea = i + 1;
                        return startIndex;
                    }
                    else
                    {
                        startIndex += tmpArea.AreaCharCount;
                    }
                }
            }
            throw new ArgumentException("The supplied area appears to not be part of RichTextCore");
        }

        /// <summary>
        /// Shifts tracked ranges for nChars inserted at index, then hands the insertion to one
        /// area. A range spanning index grows, so [2,5) with 3 chars at 4 becomes [2,8). An empty
        /// range at index moves past the new text, so a caret at 4 goes to 7. A non-empty range
        /// ending at index stays put, and ranges starting later move by nChars.
        /// </summary>
        private void OnCharsInserted(int index, int nChars)
        {
            // First notify all ranges about the insertion
            // ranges completly returned with new text,
            for (int i = 0; i < nTrackedRanges; i++)
            {
                RichTextRange range = (RichTextRange)trackedRanges[i].Target;
                if (range != null)
                {
                    if (range.Start <= index)
                    {
                        if (range.endIndex > index)
                        {
                            range.endIndex += nChars;
                        }
                        else if (range.startIndex == index && range.startIndex == range.endIndex)
                        {
                            range.startIndex += nChars;
                            range.endIndex += nChars;
                        }
                    }
                    else
                    {
                        range.startIndex += nChars;
                        range.endIndex += nChars;
                    }
                }
            }
            // Holding a use here keeps a created metrics graphics from being disposed and
            // recreated between nested Get and Release pairs during the loop. The finally block
            // releases it even if an area throws.
            if (nAreas > 0)
            {
                f.HybridGraphics g = GetMetricsGraphics();
                try
                {
                    for (int i = 0; i < nAreas; i++)
                    {
                        RichTextArea area = areas[i];
                        int areaStartIndex = GetAreaStartIndex(area, false);
                        // Only the area holding the index is told. An index at or past the last
                        // area's end goes to the last area.
                        if (index >= areaStartIndex && (index < areaStartIndex + area.AreaCharCount || i == nAreas - 1))
                        {
                            area.OnCharsInserted(index, nChars);
                            // The area holding the change needs new layout, and the start indexes
                            // after it are stale.
                            firstInvalidLayoutArea = Math.Min(i, firstInvalidLayoutArea);
                            firstInvalidStartIndexArea = Math.Min(i + 1, firstInvalidStartIndexArea);
                            break;
                        }
                    }
                }
                finally
                {
                    ReleaseMetricsGraphics(g);
                }
            }
        }

        /// <summary>
        /// Shifts tracked ranges for nChars removed at index. Starts or ends inside the removed
        /// span snap to index, and those after it move back by nChars. Deleting 3 chars at 4 turns
        /// [5,10) into [4,7), [2,6) into [2,4) and [8,9) into [5,6).
        /// </summary>
        private void OnCharsDeleted(int index, int nChars)
        {
            // First notify all texts about the deletion
            // ranges completly covered by deletion text are set to zero,
            // partially covered are shortened, 
            // and ranges behind are just moved back
            for (int i = 0; i < nTrackedRanges; i++)
            {
                RichTextRange range = (RichTextRange)trackedRanges[i].Target;
                if (range != null)
                {
                    // A start before index is untouched.
                    if (index <= range.startIndex)
                    {
                        if (range.startIndex <= index + nChars)
                        {
                            range.startIndex = index;
                        }
                        else
                        {
                            range.startIndex -= nChars;
                        }
                    }
                    if (index < range.End)
                    {
                        if (range.endIndex <= index + nChars)
                        {
                            range.endIndex = index;
                        }
                        else
                        {
                            range.endIndex -= nChars;
                        }
                    }

                }
            }

            // Only the area whose current range holds index is told. An index at or past the last
            // area's end matches no area here.
            for (int i = 0; i < nAreas; i++)
            {
                RichTextArea area = areas[i];
                int areaStartIndex = GetAreaStartIndex(area, false);
                if (index >= areaStartIndex && index < areaStartIndex + area.AreaCharCount)
                {
                    area.OnCharsDeleted(index, nChars);
                    firstInvalidLayoutArea = Math.Min(i, firstInvalidLayoutArea);
                    firstInvalidStartIndexArea = Math.Min(i + 1, firstInvalidStartIndexArea);
                    break;
                }
            }
        }

        internal void OnSelectionChanged()
        {
        }

        /// <summary>
        /// Accepts carriage return, line feed, form feed and U+2029 paragraph separator.
        /// InternalInsert stores each of them as a single '\r'.
        /// </summary>
        private static bool IsPlainTextParagraphEnder(char ch)
        {
            if (ch == '\r' || ch == '\n' || ch == (char)0x0C)
                return true;

            return ch == 0x2029;
        }

        /// <summary>
        /// When an area's char count changes by charDelta, the next area is told -charDelta through
        /// CharsFromPreviousArea, and layout and start indexes are stale from that next area on.
        /// For example, area 0 taking 5 more chars tells area 1 -5. The last area has no successor,
        /// so nothing changes for it.
        /// </summary>
        internal void AreaCharsChanged(RichTextArea richTextArea, int charDelta)
        {
            int areaIndex = richTextArea.AreaIndex;
            if (areaIndex + 1 < nAreas)
            {
                RichTextArea nextArea = areas[areaIndex + 1];
                firstInvalidLayoutArea = Math.Min(firstInvalidLayoutArea, areaIndex + 1);
                firstInvalidStartIndexArea = Math.Min(firstInvalidStartIndexArea, areaIndex + 1);
                nextArea.CharsFromPreviousArea(-charDelta);
            }
        }

        /// <summary>
        /// The area's own layout is stale, but its start is not, since a start depends only on
        /// earlier areas; only the starts after it become stale.
        /// </summary>
        internal void AreaInvalid(RichTextArea richTextArea)
        {
            int areaIndex = richTextArea.AreaIndex;
            firstInvalidLayoutArea = Math.Min(firstInvalidLayoutArea, areaIndex);
            firstInvalidStartIndexArea = Math.Min(firstInvalidStartIndexArea, areaIndex + 1);
        }

        /// <summary>
        /// Inserts str at index into the buffer and the runs, and returns the number of characters
        /// added to plainText, which is one less than str.Length for each CR LF pair. Tracked
        /// ranges and areas are not touched here; Replace notifies them afterwards. An empty str
        /// returns 0 and changes nothing.
        /// </summary>
        private int InternalInsert(int index, string str, BlockEnd end, CharProperties baseCharProps, ParagraphProperties baseParaProps)
        {
            if (str.Length == 0)
                return 0;

            PlainTextBuilder plainText = richTextData.plainText;

            int startStartIndex;
            // Prefer the block starting at index. Take the block ending at index instead when
            // there is none (at the text end) or when the right block is non-empty with other
            // properties, so a matching run on the left can be extended.
            PlainBlock plainBlock = GetPlainBlockAt(index, BlockEnd.First, out startStartIndex);
            if (plainBlock == null || (plainBlock.nChars > 0 && !ReferenceEquals(plainBlock.charProperties, baseCharProps) && startStartIndex == index))
                plainBlock = GetPlainBlockAt(index, BlockEnd.Last, out startStartIndex);



            // A non-empty block with other properties can't take the text: split it if index lies
            // strictly inside, then insert an empty block with baseCharProps at index. Otherwise
            // the block is empty or already uses baseCharProps, and it is reused.
            if (plainBlock.nChars > 0 && !ReferenceEquals(plainBlock.charProperties, baseCharProps))
            {
                if (index > startStartIndex && index < startStartIndex + plainBlock.nChars)
                {
                    SplitPlainBlock(index);
                }
                int plainBlockIndex;
                // After the split, the block starting at index is the right half, or none at the
                // text end, so plainBlockIndex is the slot for the new block.
                GetPlainBlockAt(index, BlockEnd.First, out startStartIndex, out plainBlockIndex);
                plainBlock = new PlainBlock(0, baseCharProps);
                richTextData.InsertPlainBlock(plainBlockIndex, plainBlock);
            }
            else
            {
                plainBlock.charProperties = baseCharProps;
            }

            int paragraphStartIndex;
            int paragraphIndex;
            // A null paragraph means index follows a final paragraph ender. The text then starts a
            // new paragraph, which is added to the list only when it gets an ender or, after the
            // loop, any characters.
            Paragraph paragraph = GetParagraphAt(index, out paragraphStartIndex, out paragraphIndex);
            bool paragraphIsInserted  = true;
            bool splitBefore;
            if (paragraph == null)
            {
                paragraph = new Paragraph(0, baseParaProps);
                paragraphIsInserted = false;
                splitBefore = false;
            }
            else
            {
                paragraphIsInserted = true;
                // splitBefore holds when characters of this paragraph follow index; the first
                // ender inserted must then cut them off into their own paragraph.
                splitBefore = paragraphStartIndex + paragraph.nChars > index;
            }

            int strCount = 0;
            for (int i = 0; i < str.Length; i++)
            {
                char ch = str[i];
                if (IsPlainTextParagraphEnder(ch))
                {
                    // Every ender is stored as '\r', and a CR LF pair becomes one '\r', so
                    // plainText holds exactly one character per paragraph break.
                    plainText.Insert(index++, (char)'\r');
                    if (ch == '\r' && i + 1 < str.Length && str[i + 1] == '\n')
                        i++; // skip the following linefeed

                    paragraph.nChars++;
                    plainBlock.nChars++;
                    if (splitBefore)
                    {
                        // Split right after the new '\r': the original paragraph now ends there,
                        // and its remaining characters form the next paragraph.
                        SplitParagraph(index);
                        paragraphIndex++;
                        splitBefore = false;
                    }

                    if (!paragraphIsInserted)
                    {
                        richTextData.InsertParagraph(paragraphIndex++, paragraph);
                    }
                    else
                    {
                        paragraphIndex++;
                    }



                    // Text after an ender goes into a new paragraph with the same properties, not
                    // yet in the list.
                    paragraph = new Paragraph(0, paragraph.properties);
                    paragraphIsInserted = false;

                    strCount++;
                }
                else
                {
                    plainText.Insert(index++, ch);
                    paragraph.nChars++;
                    plainBlock.nChars++;
                    strCount++;
                }

            }
            // Leftover characters after the last ender join the following paragraph when there is
            // one, since they sit in front of its text; otherwise they become a new final
            // paragraph. Appending a, CR, LF, b after x plus CR gives paragraphs of 2, 2 and 1
            // chars and returns 3.
            if (!paragraphIsInserted && paragraph.nChars > 0)
            {
                if (paragraphIndex < richTextData.nParagraphs)
                {
                    Paragraph existingParagraph = richTextData.paragraphs[paragraphIndex];
                    existingParagraph.nChars += paragraph.nChars;
                }
                else
                    richTextData.InsertParagraph(paragraphIndex, paragraph);
            }

            return strCount;
        }
        /// <summary>
        /// Inserts a whole RichTextData at strIndex, merging its paragraphs and blocks with their
        /// neighbours where properties allow, and returns the number of characters inserted. The
        /// runs are updated first and the buffer last, so the plainText.Length checks below still
        /// see the length from before the insert.
        /// </summary>
        private int InternalInsert(int strIndex, RichTextData srcData, BlockEnd end, CharProperties baseCharProps, ParagraphProperties baseParaProps)
        {
            // insert paragraphs at positions supplied
            PlainTextBuilder srcPlainText = srcData.plainText;

            // liberalAppend holds when the source carries a paragraph break: several paragraphs,
            // or one that ends in an ender. Only then can source paragraphs become separate
            // entries.
            bool liberalAppend = srcData.nParagraphs > 1;
            if (srcData.nParagraphs == 1)
                liberalAppend = RichTextChars.IsParagraphEnder(srcPlainText[srcData.paragraphs[0].nChars - 1]);

            int paragraphStartIndex;
            int paragraphIndex;
            Paragraph paragraph = GetParagraphAt(strIndex, out paragraphStartIndex, out paragraphIndex);

            bool addedlastParagraph;
            if (liberalAppend)
            {
                int existingParagraphCount = 0;
                if (paragraph != null)
                {
                    // Inside a paragraph, or at an empty one, the first source paragraph joins it.
                    // The part after strIndex is split off first; then the merged properties and
                    // the source length are applied, and the walk moves on to the next paragraph.
                    if (strIndex > paragraphStartIndex || paragraph.nChars == 0)
                    {
                        // do split of paragraph before inserting for merging the first new paragraph
                        if (strIndex < paragraphStartIndex + paragraph.nChars)
                            SplitParagraph(strIndex);

                        Paragraph srcPara = srcData.paragraphs[0];
                        paragraph.properties = baseParaProps.Merge(srcPara.properties);
                        paragraph.nChars += srcPara.nChars;
                        existingParagraphCount++;
                        paragraphIndex++;
                        if (paragraphIndex < richTextData.nParagraphs)
                            paragraph = richTextData.paragraphs[paragraphIndex];
                        else
                            paragraph = null;
                    }
                }

                // When nothing follows, or the source ends with an ender, every source paragraph
                // gets its own entry. Otherwise the last source paragraph's characters run into
                // the following paragraph, so one fewer paragraph is inserted.
                addedlastParagraph = paragraph == null || RichTextChars.IsParagraphEnder(srcPlainText[srcPlainText.Length - 1]);

                int newParagraphCount = srcData.nParagraphs;
                if (!addedlastParagraph)
                {
                    newParagraphCount--;
                }
                if (newParagraphCount > existingParagraphCount)
                    richTextData.InsertParagraphs(paragraphIndex, srcData.paragraphs, existingParagraphCount, newParagraphCount - existingParagraphCount, baseParaProps);

            }
            else
            {
                addedlastParagraph = false;
            }

            // Source text without a trailing break extends the paragraph at the insert point, or
            // is appended as a new paragraph when none follows.
            if (!addedlastParagraph)
            {
                Paragraph lastParagraph = srcData.paragraphs[srcData.nParagraphs - 1];

                if (paragraph != null)
                    paragraph.nChars += lastParagraph.nChars;
                else
                {
                    Paragraph p = new Paragraph(lastParagraph.nChars, baseParaProps.Merge(lastParagraph.properties));
                    richTextData.AddParagraph(p);

                }
            }

            // Do palinblocks
            int plainBlockStrIndex;
            int plainBlockIndex;

            // Start from the block ending at strIndex, the left neighbour, since the first source
            // block may extend it.
            PlainBlock plainBlock = GetPlainBlockAt(strIndex, BlockEnd.Last, out plainBlockStrIndex, out plainBlockIndex);

            int nFirstBlocksInOldRange = 0;

            PlainBlock oldPlainBlock = srcData.plainBlocks[0];
            CharProperties mergedCharProps = baseCharProps.Merge(oldPlainBlock.charProperties);
            bool mergePlainBlockSeperate = true;
            // The first source block joins the left block when that block is empty or already has
            // the merged properties; with no left block, it is inserted like the rest. For a
            // one-block source placed at a boundary before the text end, an empty or matching
            // right block can take it instead.
            if (plainBlock != null && plainBlock.nChars != 0 && !ReferenceEquals(mergedCharProps, plainBlock.charProperties))
            {
                if (srcData.nPlainBlocks == 1 && strIndex < richTextData.plainText.Length && (plainBlock == null || plainBlockStrIndex + plainBlock.nChars == strIndex))
                {
                    // If only one plainblock here and the char properties are equal to the supplied to the right
                    plainBlock = GetPlainBlockAt(strIndex, BlockEnd.First, out plainBlockStrIndex, out plainBlockIndex);
                    if (plainBlock.nChars == 0 || ReferenceEquals(mergedCharProps, plainBlock.charProperties))
                    {
                        mergePlainBlockSeperate = false;
                    }
                }
            }
            else
            {
                if (plainBlock == null || plainBlock.nChars == 0 || ReferenceEquals(mergedCharProps, plainBlock.charProperties))
                {
                    mergePlainBlockSeperate = false;
                }
            }
            if (mergePlainBlockSeperate)
            {
                // Split so the source blocks can go between the halves; plainBlockIndex then
                // points at the right half, which is the slot for the insert.
                if (strIndex < plainBlockStrIndex + plainBlock.nChars)
                    SplitPlainBlock(strIndex);

                plainBlock = GetPlainBlockAt(strIndex, BlockEnd.First, out plainBlockStrIndex, out plainBlockIndex);

            }
            else if (plainBlock != null)
            {
                // Grow the absorbing block, then look up the block after the absorbed characters.
                // The lookup counts only run lengths, so it already sees the new layout before the
                // buffer changes.
                plainBlock.nChars += oldPlainBlock.nChars;
                plainBlock.charProperties = mergedCharProps;
                plainBlock = GetPlainBlockAt(strIndex + oldPlainBlock.nChars, BlockEnd.First, out plainBlockStrIndex, out plainBlockIndex);
                nFirstBlocksInOldRange++;
            }

            // Blocks still to place. The last source block may merge into the right neighbour when
            // that block is empty or matches; the rest are inserted at plainBlockIndex with
            // baseCharProps passed along.
            int remainingBlocks = (srcData.nPlainBlocks - nFirstBlocksInOldRange);
            if (remainingBlocks > 0)
            {
                PlainBlock oldLastPlainBlock = srcData.plainBlocks[srcData.nPlainBlocks - 1];
                CharProperties mergeLastePlainBlockProps = oldLastPlainBlock.charProperties.Merge(baseCharProps);
                if (plainBlock != null)
                {
                    if (plainBlock.nChars == 0 || ReferenceEquals(mergeLastePlainBlockProps, plainBlock.charProperties))
                    {
                        plainBlock.nChars += oldLastPlainBlock.nChars;
                        plainBlock.charProperties = mergeLastePlainBlockProps;
                        remainingBlocks--;
                    }
                }
                if (remainingBlocks > 0)
                    richTextData.InsertPlainBlocks(plainBlockIndex, srcData.plainBlocks, nFirstBlocksInOldRange, remainingBlocks, baseCharProps);
            }

            #region Do plainText
            // The buffer changes last, once every run length already describes the new text.
            richTextData.plainText.Insert(strIndex, srcPlainText, 0, srcPlainText.Length);
            #endregion


            return srcPlainText.Length;
        }

        /// <summary>
        /// Removes nChars at index from the buffer, then trims the plain blocks and the paragraphs
        /// by the same count, and returns nChars. Each pass looks up the run at index. A run that
        /// starts at index and lies wholly inside the range is deleted, one that starts earlier is
        /// cut back to end at index, and one reaching past the range is shortened by what remains.
        /// Blocks of 3 and 4 with 2 chars deleted at 2 become 2 and 3.
        /// </summary>
        private int InternalDelete(int index, int nChars)
        {
            richTextData.plainText.Delete(index, nChars);

            #region Update paragraph/plainblocks
            // Delete all paragraphs and update the character counter of the partly covered paragraphs

            int paragraphIndex;
            int remainingChars = nChars;
            while (remainingChars > 0)
            {
                // Once the previous run has been cut back to end at index, this lookup finds the
                // next run; paragraphIndex receives the block's start index here.
                PlainBlock plainBlock = GetPlainBlockAt(index, out paragraphIndex);
                int paragraphEnd = paragraphIndex + plainBlock.nChars;
                int countToParagraphEnd = paragraphEnd - index;
                if (remainingChars >= countToParagraphEnd)
                {
                    if (index == paragraphIndex)
                    {
                        DeletePlainBlockAt(index);
                    }
                    else
                    {
                        plainBlock.nChars -= countToParagraphEnd;
                    }
                    remainingChars -= countToParagraphEnd;
                }
                else
                {
                    plainBlock.nChars -= remainingChars;
                    remainingChars = 0;
                }
            }

            remainingChars = nChars;
            while (remainingChars > 0)
            {
                // Same walk for paragraphs; paragraphIndex again receives the start index, not the
                // list slot.
                Paragraph paragraph = GetParagraphAt(index, out paragraphIndex);
                int paragraphEnd = paragraphIndex + paragraph.nChars;
                int countToParagraphEnd = paragraphEnd - index;
                if (remainingChars >= countToParagraphEnd)
                {
                    if (index == paragraphIndex)
                    {
                        DeleteParagraphAt(index);
                    }
                    else
                    {
                        paragraph.nChars -= countToParagraphEnd;
                    }
                    remainingChars -= countToParagraphEnd;
                }
                else
                {
                    paragraph.nChars -= remainingChars;
                    remainingChars = 0;
                }
            }
            #endregion
            return nChars;
        }

        /// <summary>
        /// Changes the runs first, then tells ranges and areas using the count actually deleted.
        /// </summary>
        internal void Delete(int index, int nChars)
        {
            int deleted = InternalDelete(index, nChars);
            OnCharsDeleted(index, deleted);
        }

        /// <summary>
        /// Inserts text at index, then removes the nChars that now follow it. Because the insert
        /// goes first, the old characters sit at index + inserted when they are deleted: Replace(5,
        /// 2, "abc") puts abc at 5 to 7 and deletes 8 and 9. Notifications follow in the same order
        /// with the same positions. end is First when characters are replaced and Last for a pure
        /// insert.
        /// </summary>
        internal void Replace(int index, int nChars, string text, CharProperties baseCharProps, ParagraphProperties baseParaProps)
        {
            // First do the insertation since this will not break any pointers/indexes
            // used in a following deletation
            int inserted = InternalInsert(index, text, nChars > 0 ? BlockEnd.First : BlockEnd.Last, baseCharProps, baseParaProps);
            int deleted = InternalDelete(index + inserted, nChars);
            OnCharsInserted(index, inserted);
            OnCharsDeleted(index + inserted, deleted);
        }

        /// <summary>
        /// Same order as the string overload, with a RichTextData source.
        /// </summary>
        internal void Replace(int index, int nChars, RichTextData srcData, CharProperties charProps, ParagraphProperties baseParaProps)
        {
            // First do the insertation since this will not break any pointers/indexes
            // used in a following deletation
            int inserted = InternalInsert(index, srcData, nChars > 0 ? BlockEnd.First : BlockEnd.Last, charProps, baseParaProps);
            int deleted = InternalDelete(index + inserted, nChars);
            OnCharsInserted(index, inserted);
            OnCharsDeleted(index + inserted, deleted);
        }

        /// <summary>
        /// Cuts the block holding strIndex in two. Both halves keep its properties, and the right
        /// half is inserted after it. pos counts the characters after strIndex: a block starting at
        /// 10 with 6 chars, split at 12, keeps 2 and gives 4 to the new block. A strIndex on a
        /// block boundary throws ArgumentException.
        /// </summary>
        private void SplitPlainBlock(int strIndex)
        {
            int plainBlockStrStartIndex;
            int plainBlockIndex;
            PlainBlock currPlainBlock = GetPlainBlockAt(strIndex, BlockEnd.First, out plainBlockStrStartIndex, out plainBlockIndex);
            int pos = currPlainBlock.nChars - (strIndex - plainBlockStrStartIndex);
            if (pos == 0 || pos == currPlainBlock.nChars)
                throw new ArgumentException("The supplied strIndex lies in between two plainblocks");

            PlainBlock newPlainBlock = new PlainBlock(pos, currPlainBlock.charProperties);
            currPlainBlock.nChars -= pos;

            richTextData.InsertPlainBlock(plainBlockIndex + 1, newPlainBlock);
        }

        /// <summary>
        /// Paragraph version of SplitPlainBlock; the new paragraph after the cut takes the old
        /// one's properties.
        /// </summary>
        private void SplitParagraph(int strIndex)
        {
            int paragraphStrStartIndex;
            int paragraphIndex;
            Paragraph currParagraph = GetParagraphAt(strIndex, out paragraphStrStartIndex, out paragraphIndex);
            int pos = currParagraph.nChars - (strIndex - paragraphStrStartIndex);
            if (pos == 0 || pos == currParagraph.nChars)
                throw new ArgumentException("The supplied strIndex lies in between two paragraphs");

            Paragraph newParagraph = new Paragraph(pos, currParagraph.properties);
            currParagraph.nChars -= pos;

            richTextData.InsertParagraph(paragraphIndex + 1, newParagraph);
        }

        /// <summary>
        /// Applies charFormat over [index, index+nChars) block by block, splitting at both ends so
        /// only covered characters change. A block covering 0 to 10, formatted from 3 to 6, becomes
        /// blocks 0-3, 3-6 and 6-10, and only the middle one gets new properties. nChars 0 does
        /// nothing.
        /// </summary>
        internal void SetCharFormat(int index, int nChars, CharFormat charFormat)
        {
            if (nChars == 0)
                return;

            int endPos = index + nChars;

            int pos = index;
            while (pos < endPos)
            {
                int plainBlockIndex;
                PlainBlock plainBlock = GetPlainBlockAt(pos, BlockEnd.First, out plainBlockIndex);
                // New properties are computed from this block's current ones, so each block gets
                // its own result. They are taken before the splits, which leave the properties
                // unchanged.
                CharProperties newCharProperties = CharPropertiesCache.GetCharProperties(plainBlock.charProperties, charFormat);
                if (pos > plainBlockIndex)
                {
                    SplitPlainBlock(pos);
                    plainBlock = GetPlainBlockAt(pos, BlockEnd.First, out plainBlockIndex);
                }
                if (plainBlockIndex + plainBlock.nChars > endPos)
                {
                    SplitPlainBlock(endPos);
                }

                plainBlock.charProperties = newCharProperties;
                // Continue at the end of the block just changed, which is endPos itself after the
                // split at endPos.
                pos = plainBlockIndex + plainBlock.nChars;
            }
        }

        /// <summary>
        /// Sets paraFormat on each paragraph overlapping [index, index+nChars), starting with the
        /// one holding index even when nChars is 0. An index right after a final paragraph ender
        /// finds no paragraph and changes nothing.
        /// </summary>
        internal void SetParagraphFormat(int index, int nChars, ParagraphFormat paraFormat)
        {
            int paragraphStartIndex;
            Paragraph paragraph = GetParagraphAt(index, out paragraphStartIndex);
            int pos = paragraphStartIndex;
            if (paragraph != null)
            {
                do
                {
                    ParagraphProperties newProperties = ParagraphPropertiesCache.GetParagraphProperties(paragraph.properties, paraFormat);
                    paragraph.properties = newProperties;
                    pos += paragraph.nChars;
                    if (pos < index + nChars)
                    {
                        int nextParagraphIndex;
                        paragraph = GetParagraphAt(pos, out nextParagraphIndex);
                    }
                }
                while (pos < index + nChars);
            }

        }


        /// <summary>
        /// The base body is empty; derived classes override it for their cleanup.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        #region KeyHandler
        /// <summary>
        /// Process Cmd-key commands in the editor.
        /// </summary>
        public void OnKeyDown(System.Windows.Forms.KeyEventArgs ke)
        {
            // Control picks the larger unit for each key, and Shift is passed on to the
            // selection's move calls.
            switch (ke.KeyCode)
            {
                case System.Windows.Forms.Keys.Left:
                    Selection.MoveLeft(ke.Control ? TextUnit.Word : TextUnit.Character, 1, ke.Shift);                    
                    break;
                case System.Windows.Forms.Keys.Right:
                    Selection.MoveRight(ke.Control ? TextUnit.Word : TextUnit.Character, 1, ke.Shift);                    
                    break;
                case System.Windows.Forms.Keys.Up:
                    Selection.MoveUp(ke.Control ? TextUnit.Paragraph : TextUnit.Line, 1, ke.Shift);                    
                    break;
                case System.Windows.Forms.Keys.Down:
                    Selection.MoveDown(ke.Control ? TextUnit.Paragraph : TextUnit.Line, 1, ke.Shift);                    
                    break;

                // Prior and Next are the Page Up and Page Down keys; with Control the unit becomes
                // Display instead of Page.
                case System.Windows.Forms.Keys.Prior:
                    Selection.MoveUp(ke.Control ? TextUnit.Display : TextUnit.Page, 1, ke.Shift);                    
                    break;
                case System.Windows.Forms.Keys.Next:
                    Selection.MoveDown(ke.Control ? TextUnit.Display : TextUnit.Page, 1, ke.Shift);                    
                    break;

                case System.Windows.Forms.Keys.Back:
                    // The count is -1 for Backspace and 1 for Delete; Control makes the unit a
                    // word.
                    Selection.Delete(ke.Control ? TextUnit.Word : TextUnit.Character, -1);
                    break;
                case System.Windows.Forms.Keys.Delete:
                    Selection.Delete(ke.Control ? TextUnit.Word : TextUnit.Character, 1);
                    break;
                case System.Windows.Forms.Keys.End:
                    break;
                case System.Windows.Forms.Keys.Home:
                    break;
                default:
                    break;
            }
        }

        public void OnKeyPress(System.Windows.Forms.KeyPressEventArgs kp)
        {
            char c = kp.KeyChar;
            // Char 8 is backspace; every other character, control characters included, is typed as
            // a one-character string.
            if (c == 8)
            {
                //Backspace is sent as KeyPress, but we've handled it already in OnKeyDown
            }
            else
            {
                Selection.TypeText(new string(kp.KeyChar, 1));
            }
        }
        #endregion
    }

}
