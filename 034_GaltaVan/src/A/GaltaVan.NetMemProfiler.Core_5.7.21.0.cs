/*
 * Writes the end of a ZIP archive: a central directory made from each entry flagged as included in
 * the latest save, then, when needed, a ZIP64 end record with its locator, and last the classic
 * end-of-central-directory record carrying the archive comment. WriteCentralDirectoryStructure
 * buffers the entry headers, works out the directory's start offset and size from the stream
 * position after writing, decides whether ZIP64 is required, and builds the records with the
 * private helpers. When the output is a KTJ, it patches segment numbers into those records before
 * writing them. The rest is a 32-bit FNV-1a string hash and plain data structs and enums.
 */
namespace A {internal static class ZipCentralDirectoryWriter {private const uint EndOfCentralDirectorySignature=0x06054b50;
private const uint Zip64EndOfCentralDirectoryRecordSignature=0x06064b50;
private const uint Zip64EndOfCentralDirectoryLocatorSignature=0x07064b50;
/// <summary>
/// Returns true when ZIP64 records were written. ContiguousWrite is set before the first write and
/// cleared after the last one on the normal path, so it spans the directory and both end records.
/// </summary>
public static bool WriteCentralDirectoryStructure(System.IO.Stream output, System.Collections.Generic.ICollection<Ionic.Zip.ZipEntry> entries, uint segmentCount, Ionic.Zip.Zip64Option zip64, string comment, ITJ container)
{KTJ segmentedStream=output as KTJ;
if (segmentedStream!=null)
{
segmentedStream.ContiguousWrite=true;
}
long directoryLength=0;
// Buffering the headers gives the directory's exact byte length, which is needed to find where the
// directory began once it has been written.
using (System.IO.MemoryStream buffer=new System.IO.MemoryStream()){
foreach (Ionic.Zip.ZipEntry entry in entries)
{
if (entry.IncludedInMostRecentSave)
{
entry.QL(buffer);
}
}
byte[] directoryBytes=buffer.ToArray();
output.Write(directoryBytes,0,directoryBytes.Length);
directoryLength=directoryBytes.Length;
}
Ionic.Zip.CountingStream countingStream=output as Ionic.Zip.CountingStream;
// A CountingStream's ComputedPosition is preferred to Position. For example, an end position of
// 5000 with 300 buffered bytes gives a start of 4700 and a size of 300.
long endPosition=(countingStream!=null)? countingStream.ComputedPosition : output.Position;
long startPosition=endPosition-directoryLength;
// A nonzero V from the segmented stream turns on the segment patching below. Any other stream
// gives 0, which skips it.
uint startSegment=(uint)((segmentedStream!=null)? segmentedStream.V : 0);
long directorySize=endPosition-startPosition;
// Uses the same IncludedInMostRecentSave filter as the write loop, so the count matches the
// headers actually written.
int entryCount=ZipCentralDirectoryWriter.CountEntries(entries);
// ZIP64 is needed when it is forced, when the count reaches 65535 (the all-ones value of the
// 16-bit field), or when the size or offset goes past the 32-bit maximum.
bool needsZip64=(zip64==Ionic.Zip.Zip64Option.Always||entryCount>=65535||directorySize>4294967295||startPosition>4294967295);
byte[] endRecord=null;
if (needsZip64)
{
if (zip64==Ionic.Zip.Zip64Option.Never)
{
// The message depends on the declaring type of the calling method one frame up: a ZipFile caller
// is pointed to one setting, and any other caller to the other.
if (new System.Diagnostics.StackFrame(1).GetMethod().DeclaringType==typeof(Ionic.Zip.ZipFile))
{
throw new Ionic.Zip.ZipException("The archive requires a ZIP64 Central Directory. Consider setting the ZipFile.UseZip64WhenSaving property.");
}
else
{
throw new Ionic.Zip.ZipException("The archive requires a ZIP64 Central Directory. Consider setting the ZipOutputStream.EnableZip64 property.");
}
}
// Both records are built before anything is written, so their combined length can be passed to D
// when patching.
byte[] zip64Record=ZipCentralDirectoryWriter.BuildZip64EndOfCentralDirectory(startPosition,endPosition,entryCount,segmentCount);
endRecord=ZipCentralDirectoryWriter.BuildEndOfCentralDirectory(startPosition,endPosition,zip64,entryCount,comment,container);
if (startSegment!=0)
{
// The value returned by D goes into offsets 16 and 20 of the ZIP64 record, which are its two
// disk-number fields. It also goes into offsets 60 and 72, which fall in the locator that starts
// at 56: its disk field and its total-disk field.
uint segment=segmentedStream.D(zip64Record.Length+endRecord.Length);
int offset=16;
System.Array.Copy(System.BitConverter.GetBytes(segment),0,zip64Record,offset,4);
offset+=4;
System.Array.Copy(System.BitConverter.GetBytes(segment),0,zip64Record,offset,4);
offset=60;
System.Array.Copy(System.BitConverter.GetBytes(segment),0,zip64Record,offset,4);
offset+=4;
offset+=8;
System.Array.Copy(System.BitConverter.GetBytes(segment),0,zip64Record,offset,4);
}
output.Write(zip64Record,0,zip64Record.Length);
}
else
{
endRecord=ZipCentralDirectoryWriter.BuildEndOfCentralDirectory(startPosition,endPosition,zip64,entryCount,comment,container);
}
if (startSegment!=0)
{
// Offsets 4 and 6 are the classic record's two 16-bit disk-number fields, and the cast keeps only
// the low 16 bits of D's result.
ushort segmentNumber=(ushort)segmentedStream.D(endRecord.Length);
int offset=4;
System.Array.Copy(System.BitConverter.GetBytes(segmentNumber),0,endRecord,offset,2);
offset+=2;
System.Array.Copy(System.BitConverter.GetBytes(segmentNumber),0,endRecord,offset,2);
offset+=2;
}
output.Write(endRecord,0,endRecord.Length);
if (segmentedStream!=null)
{
segmentedStream.ContiguousWrite=false;
}
// Tells the caller whether the archive now depends on ZIP64 records.
return needsZip64;
}
/// <summary>
/// Picks the encoding for text. When N is Never the result is B, and when N is Always it is Q.
/// Otherwise B is kept if the text round-trips through it unchanged, and null text also gets B. If
/// B alters any character, for example one it cannot represent, Q is used instead.
/// </summary>
private static System.Text.Encoding GetEncoding(ITJ container, string text)
{
if (container.N==Ionic.Zip.ZipOption.Never)
{
return container.B;
}
if (container.N==Ionic.Zip.ZipOption.Always)
{
return container.Q;
}
System.Text.Encoding defaultEncoding=container.B;
if (text==null)
{
return defaultEncoding;
}
byte[] bytes=defaultEncoding.GetBytes(text);
string roundTrip=defaultEncoding.GetString(bytes,0,bytes.Length);
if (roundTrip.Equals(text))
{
return defaultEncoding;
}
return container.Q;
}
/// <summary>
/// Builds the 22 fixed bytes plus the encoded comment, all little-endian.
/// </summary>
private static byte[] BuildEndOfCentralDirectory(long startPosition, long endPosition, Ionic.Zip.Zip64Option zip64, int entryCount, string comment, ITJ container)
{
System.Text.Encoding encoding=ZipCentralDirectoryWriter.GetEncoding(container,comment);
int index=0;
int baseLength=22;
byte[] commentBytes=null;
short commentLength=0;
if (comment!=null&&comment.Length!=0)
{
commentBytes=encoding.GetBytes(comment);
commentLength=(short)commentBytes.Length;
}
byte[] record=new byte[baseLength+commentLength];
int position=0;
System.Array.Copy(System.BitConverter.GetBytes(EndOfCentralDirectorySignature),0,record,position,4);
position+=4;
// The disk-number fields are written as zero here. WriteCentralDirectoryStructure overwrites them
// for segmented output.
record[position++]=0;
record[position++]=0;
record[position++]=0;
record[position++]=0;
// The 0xFFFF markers send readers to the ZIP64 record. Otherwise both entry counts hold the same
// value, so 300 entries gives bytes 0x2C, 0x01 twice.
if (entryCount>=65535||zip64==Ionic.Zip.Zip64Option.Always)
{
for (index=0; index<4; index++)
{
record[position++]=255;
}
}
else
{
record[position++]=(byte)(entryCount&0x000000ff);
record[position++]=(byte)((entryCount&0x0000ff00)>>8);
record[position++]=(byte)(entryCount&0x000000ff);
record[position++]=(byte)((entryCount&0x0000ff00)>>8);
}
long directorySize=endPosition-startPosition;
// Both the size and the offset become all-ones when either of them reaches the 32-bit limit.
if (directorySize>=4294967295||startPosition>=4294967295)
{
for (index=0; index<8; index++)
{
record[position++]=255;
}
}
else
{
record[position++]=(byte)(directorySize&0x000000ff);
record[position++]=(byte)((directorySize&0x0000ff00)>>8);
record[position++]=(byte)((directorySize&0x00ff0000)>>16);
record[position++]=(byte)((directorySize&0xff000000)>>24);
record[position++]=(byte)(startPosition&0x000000ff);
record[position++]=(byte)((startPosition&0x0000ff00)>>8);
record[position++]=(byte)((startPosition&0x00ff0000)>>16);
record[position++]=(byte)((startPosition&0xff000000)>>24);
}
if (comment==null||comment.Length==0)
{
record[position++]=0;
record[position++]=0;
}
else
{
// The array was sized as 22 plus commentLength and position is 20 here, so the sum equals the
// array length and the clamp leaves the comment whole.
if (commentLength+position+2>record.Length)
{
commentLength=(short)(record.Length-position-2);
}
record[position++]=(byte)(commentLength&0x00ff);
record[position++]=(byte)((commentLength&0xff00)>>8);
if (commentLength!=0)
{
for (index=0; index<commentLength&&(position+index)<record.Length; index++)
{
record[position+index]=commentBytes[index];
}
position+=index;
}
}
return record;
}
/// <summary>
/// Builds the 56-byte ZIP64 end record followed by its 20-byte locator, 76 bytes in all.
/// </summary>
private static byte[] BuildZip64EndOfCentralDirectory(long startPosition, long endPosition, int entryCount, uint segmentCount)
{
byte[] record=new byte[76];
int position=0;
System.Array.Copy(System.BitConverter.GetBytes(Zip64EndOfCentralDirectoryRecordSignature),0,record,position,4);
position+=4;
// 44 is the size of the record after its first 12 bytes (56 minus 12).
System.Array.Copy(System.BitConverter.GetBytes(44L),0,record,position,8);
position+=8;
// 45 is the version-made-by and version-needed value that ZIP64 requires.
record[position++]=45;
record[position++]=0;
record[position++]=45;
record[position++]=0;
// Eight zero bytes fill the two 32-bit disk-number fields, which the writer patches for segmented
// output.
for (int i=0; i<8; i++)
{
record[position++]=0;
}
// The count fills both the entries-on-this-disk field and the total-entries field.
long count=entryCount;
System.Array.Copy(System.BitConverter.GetBytes(count),0,record,position,8);
position+=8;
System.Array.Copy(System.BitConverter.GetBytes(count),0,record,position,8);
position+=8;
System.Array.Copy(System.BitConverter.GetBytes(endPosition-startPosition),0,record,position,8);
position+=8;
System.Array.Copy(System.BitConverter.GetBytes(startPosition),0,record,position,8);
position+=8;
System.Array.Copy(System.BitConverter.GetBytes(Zip64EndOfCentralDirectoryLocatorSignature),0,record,position,4);
position+=4;
// The zero check stops segmentCount-1 wrapping around to the uint maximum when there are no
// segments.
System.Array.Copy(System.BitConverter.GetBytes(segmentCount==0?0u:segmentCount-1),0,record,position,4);
position+=4;
// The locator points to endPosition because the ZIP64 record is written immediately after the
// central directory ends.
System.Array.Copy(System.BitConverter.GetBytes(endPosition),0,record,position,8);
position+=8;
System.Array.Copy(System.BitConverter.GetBytes(segmentCount),0,record,position,4);
position+=4;
return record;
}
/// <summary>
/// Counts only entries flagged IncludedInMostRecentSave, so an empty collection or one with no
/// flagged entries gives 0.
/// </summary>
private static int CountEntries(System.Collections.Generic.ICollection<Ionic.Zip.ZipEntry> entries)
{
int count=0;
foreach (Ionic.Zip.ZipEntry entry in entries)
{
if (entry.IncludedInMostRecentSave)
{
count++;
}
}
return count;
}
}
/// <summary>
/// Null input returns 0. Otherwise the hash starts at the FNV-1a 32-bit offset basis, and for each
/// UTF-16 character (not each byte) it XORs the character in and multiplies by the FNV prime.
/// Arithmetic wraps modulo 2^32 in the default unchecked context.
/// </summary>
internal sealed class Fnv1aHash {internal static uint Compute(string text)
{
uint hash = default;

if (text!=null)
{
hash=2166136261u;
for (int i=0; i<text.Length; i++)
{
hash=(text[i]^hash)*16777619u;
}
}
return hash;
}
}
internal struct DoublePair {internal double First;
internal double Second;
}
internal struct ExtendedHeader {internal uint Field1;
internal uint Field2;
internal uint Field3;
internal uint Field4;
internal uint Field5;
internal uint Field6;
internal ushort Field7;
internal ushort Field8;
internal uint Field9;
}
internal struct IndexedItem {internal uint Index;
internal MCJ Item;
}
internal struct IndexedBuffer {internal uint Index;
internal byte[] Data;
}
[System.Flags]
internal enum KindFlags : ushort {Bit0=1,
Bit1=2,
Bit2=4,
Bit3=8,
Bit4=16,
Bit5=32,
Bit6=64,
}
internal enum CodeValue : uint {Code1=1,
Code1024=1024,
Code1025=1025,
Code1026=1026,
Code2048=2048,
}
[System.Flags]
internal enum OptionFlags : uint {Bit0=1,
Bit1=2,
Bit2=4,
Bit3=8,
Bit4=16,
Bit5=32,
Bit6=64,
Bit7=128,
Bit8=256,
Bit9=512,
Bit10=1024,
Bit11=2048,
}
internal struct NamedIdPair {internal uint Id;
internal uint Value;
internal string Name;
}
internal enum ComplexityLevel : int {Level0=0,
Level1=1,
Level2=2,
Level4=4,
Level5=5,
}
/// <summary>
/// Pairs a 16-bit segment with a 32-bit offset, with the same layout as SegmentOffsetPair.
/// </summary>
internal struct SegmentedAddress {internal ushort Segment;
internal uint Offset;
}
internal struct NamedBlob {internal uint Id;
internal uint Value;
internal byte[] Data;
internal string Name;
}
internal struct ByteBuffer {internal byte[] Data;
}
[System.Flags]
internal enum PairFlags : uint {Bit0=1,
Bit1=2,
}
internal struct DefinitionRecord {internal uint Field1;
internal uint Field2;
internal ushort Field3;
internal uint Field4;
internal uint Field5;
internal uint Field6;
internal uint Field7;
internal uint Field8;
internal string Name;
}
[System.Flags]
internal enum DataFlags : uint {None=0,
Bit0=1,
Bit1=2,
Bit2=4,
Bit3=8,
}
internal enum BinaryState : int {Zero=0,
One=1,
}
internal struct UInt64Pair {internal ulong First;
internal ulong Second;
}
internal struct EntryInfo {internal uint Id;
internal byte First;
internal byte Second;
}
internal struct IdWithValue {internal uint Id;
internal int Value;
}
internal struct NamedRecord {internal uint Field1;
internal uint Field2;
internal string Name;
}
[System.Flags]
internal enum ByteFlags : byte {Bit0=1,
Bit1=2,
Bit2=4,
Bit3=8,
Bit4=16,
Bit5=32,
Bit6=64,
Bit7=128,
}
/// <summary>
/// Set is the only named value, so default(SingleState), which is 0, has no name.
/// </summary>
internal enum SingleState : byte {Set=1,
}
internal struct NamedEntry {internal int Index;
internal uint Value;
internal string Name;
}
internal struct SegmentOffsetPair {internal ushort Segment;
internal uint Offset;
}
internal struct NamedId {internal uint Id;
internal string Name;
}
internal struct RawBuffer {internal byte[] Data;
}
internal struct NamedReference {internal uint Field1;
internal uint Field2;
internal ushort Field3;
internal ushort Field4;
internal ushort Field5;
internal string Name;
}
internal struct LocationRecord {internal ushort Field1;
internal byte Field2;
internal byte Field3;
internal uint Field4;
internal uint Field5;
internal uint Field6;
internal string Name;
}
internal struct ExtendedRecord {internal uint Field1;
internal uint Field2;
internal uint Field3;
internal uint Field4;
internal uint Field5;
internal uint Field6;
internal uint Field7;
internal uint Field8;
internal ushort Field9;
internal byte Field10;
internal ushort Field11;
internal string Name;
}
/// <summary>
/// Each alias shares its value with the member above it, so Kind0Alias == Kind0 and Kind1Alias ==
/// Kind1.
/// </summary>
internal enum PairedKind : int {Kind0=0,
Kind0Alias=0,
Kind1=1,
Kind1Alias=1,
Kind2=2,
Kind3=3,
Kind4=4,
Kind5=5,
Kind6=6,
Kind7=7,
Kind8=8,
Kind9=9,
}
internal struct UInt64Interval {internal ulong First;
internal ulong Second;
}
/// <summary>
/// LowMask is bits 0 to 23 (0x00FFFFFF), MiddleMask is bits 24 to 30 (0x7F000000), and HighBit is
/// bit 31. Together they cover all 32 bits without overlapping.
/// </summary>
[System.Flags]
internal enum BitMasks : uint {LowMask=16777215,
MiddleMask=2130706432,
HighBit=2147483648,
}
internal struct UInt16Pair {internal ushort First;
internal ushort Second;
}
internal enum Classification : int {Value0=0,
Value1=1,
Value2=2,
Value3=3,
}
internal struct UInt32Value {internal uint Value;
}
/// <summary>
/// Each name is the hexadecimal form of its value, for example 4097 = 0x1001. Record111AAlias and
/// Record113BAlias reuse existing values.
/// </summary>
internal enum RecordKind : int {Record0006=6,
Record0404=1028,
Record1001=4097,
Record1002=4098,
Record1003=4099,
Record1004=4100,
Record1005=4101,
Record1006=4102,
Record1007=4103,
Record1008=4104,
Record1009=4105,
Record100A=4106,
Record100B=4107,
Record100C=4108,
Record100D=4109,
Record100E=4110,
Record100F=4111,
Record1010=4112,
Record1011=4113,
Record1012=4114,
Record1013=4115,
Record1014=4116,
Record1015=4117,
Record1016=4118,
Record1017=4119,
Record1018=4120,
Record1019=4121,
Record101A=4122,
Record101B=4123,
Record101C=4124,
Record101D=4125,
Record101E=4126,
Record101F=4127,
Record1020=4128,
Record1021=4129,
Record1022=4130,
Record1023=4131,
Record1024=4132,
Record1025=4133,
Record1026=4134,
Record1027=4135,
Record1028=4136,
Record1029=4137,
Record1100=4352,
Record1101=4353,
Record1102=4354,
Record1103=4355,
Record1104=4356,
Record1105=4357,
Record1106=4358,
Record1107=4359,
Record1108=4360,
Record1109=4361,
Record110A=4362,
Record110B=4363,
Record110C=4364,
Record110D=4365,
Record110E=4366,
Record110F=4367,
Record1110=4368,
Record1111=4369,
Record1112=4370,
Record1113=4371,
Record1114=4372,
Record1115=4373,
Record1116=4374,
Record1117=4375,
Record1118=4376,
Record1119=4377,
Record111A=4378,
Record111AAlias=4378,
Record111B=4379,
Record111C=4380,
Record111D=4381,
Record111E=4382,
Record111F=4383,
Record1120=4384,
Record1121=4385,
Record1122=4386,
Record1123=4387,
Record1124=4388,
Record1125=4389,
Record1126=4390,
Record1127=4391,
Record1128=4392,
Record1129=4393,
Record112A=4394,
Record112B=4395,
Record112C=4396,
Record112D=4397,
Record112E=4398,
Record112F=4399,
Record1130=4400,
Record1131=4401,
Record1132=4402,
Record1133=4403,
Record1134=4404,
Record1135=4405,
Record1136=4406,
Record1137=4407,
Record1138=4408,
Record1139=4409,
Record113A=4410,
Record113B=4411,
Record113C=4412,
Record113BAlias=4411,
}
/// <summary>
/// Kind255 is the largest value a byte can hold.
/// </summary>
internal enum ByteKind : byte {Kind1=1,
Kind2=2,
Kind3=3,
Kind255=255,
}
internal struct LargeHeader {internal uint Field1;
internal uint Field2;
internal uint Field3;
internal uint Field4;
internal uint Field5;
internal uint Field6;
internal uint Field7;
internal uint Field8;
internal uint Field9;
internal uint Field10;
internal uint Field11;
internal uint Field12;
internal ushort Field13;
internal byte Field14;
internal byte Field15;
internal string Name;
}
internal struct IdName {internal uint Id;
internal string Name;
}
internal struct Int16Value {internal short Value;
}
internal struct SmallHeader {internal int Field1;
internal ushort Field2;
internal int Field3;
internal byte Field4;
}
internal enum SortOption : int {Option0=0,
Option1=1,
Option2=2,
Option3=3,
Option4=4,
Option5=5,
Option6=6,
Option7=7,
Option8=8,
}
internal enum FormatKind : int {Kind0=0,
Kind1=1,
Kind2=2,
Kind3=3,
Kind4=4,
}
internal struct IndexedChunk {internal uint Index;
internal byte[] Data;
}
internal struct NamedSegmentedAddress {internal ushort Segment;
internal uint Offset;
internal string Name;
}}
