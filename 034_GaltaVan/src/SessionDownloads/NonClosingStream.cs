/*
 * A ForwardingStream whose Close does nothing, so closing it leaves the wrapped stream open.
 */
namespace SessionDownloads
{
	internal class NonClosingStream : ForwardingStream
	{
		public NonClosingStream(System.IO.Stream baseStream) : base(baseStream)
		{
		}

		public override void Close()
		{
		}
	}
}
