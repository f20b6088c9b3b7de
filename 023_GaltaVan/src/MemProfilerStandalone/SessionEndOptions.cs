/*
 * A mutable holder for three independent boolean options, each a plain field-backed property with
 * no validation or side effects; all three stay false until a caller sets them.
 */
namespace MemProfilerStandalone
{
	/// <summary>
	/// Internal, so only code in this assembly can create or read these options.
	/// </summary>
	internal class SessionEndOptions
	{
		private bool collectFullSnapshot;

		private bool stopSession;

		private bool startUI;

		public bool CollectFullSnapshot
		{
			get
			{
				return collectFullSnapshot;
			}
			set
			{
				collectFullSnapshot = value;
			}
		}

		public bool StopSession
		{
			get
			{
				return this.stopSession;
			}
			set
			{
				this.stopSession = value;
			}
		}

		public bool StartUI
		{
			get
			{
				return this.startUI;
			}
			set
			{
				this.startUI = value;
			}
		}
	}
}
