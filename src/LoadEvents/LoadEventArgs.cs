/*
 * Event data that carries a request kind and a detail string, both set once by the constructor
 * through private setters and exposed only through getters.
 */
namespace LoadEvents
{
	internal sealed partial class LoadEventArgs : System.EventArgs
	{
		private dn.FileRequestKind source;

		private string detail;

		/// <summary>Instance hook; nothing implements it.</summary>
		static partial void RegisterInstance(LoadEventArgs instance);

		public LoadEventArgs(dn.FileRequestKind requestKind, string requestDetail)
		{
			// Runs the shared runtime bootstrap before any field is set. PageLoader's constructor
			// makes the same call.
			EnsureInitialized();
			RegisterInstance(this);
			SetSource(requestKind);
			SetDetail(requestDetail);
		}

		public dn.FileRequestKind GetSource()
			=> source;

		private void SetSource(dn.FileRequestKind value)
			=> source = value;

		public string GetDetail()
			=> detail;

		private void SetDetail(string value)
			=> detail = value;

		internal static void EnsureInitialized()
			=> Diagnostics2.Bootstrapper.Run();
	}
}
