/*
 * Signature and identifier constants for reading or writing ZIP archive records and AES-encrypted
 * entries.
 */
namespace GaltaVan.NetMemProfiler.Internal;

internal static class ZipConstants
{
	public const uint PackedToRemovableMediaSignature = 808471376u;

	public const uint Zip64EndOfCentralDirectoryRecordSignature = 101075792u;

	public const uint Zip64EndOfCentralDirectoryLocatorSignature = 117853008u;

	public const uint EndOfCentralDirectorySignature = 101010256u;

	public const int LocalFileHeaderSignature = 67324752;

	/// <summary>
	/// DataDescriptorSignature and SplitArchiveSignature share one value, so the position in the
	/// stream must decide which record it is.
	/// </summary>
	public const int DataDescriptorSignature = 134695760;

	public const int SplitArchiveSignature = 134695760;

	public const int CentralDirectoryHeaderSignature = 33639248;

	public const int AesKeySize = 192;

	public const int AesBlockSize = 128;

	/// <summary>
	/// The three AES algorithm ids are consecutive values.
	/// </summary>
	public const ushort AesAlgorithmId128 = 26126;

	public const ushort AesAlgorithmId192 = 26127;

	public const ushort AesAlgorithmId256 = 26128;
}
