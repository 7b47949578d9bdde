/*
 * Holds the state of one page load: a busy flag, a mode, a title, a caption, a key, and for
 * profile loads a profile and a URL. Load starts a keyed load. Initialize starts a profile load
 * and uses the location as the key. Both set the busy flag, and only SetIsBusy clears it.
 */
namespace PageLoading
{
	internal sealed partial class PageLoader
	{
		private bool isBusy;
		private dk.LoadMode mode;
		private string title;
		private string caption;
		private string key;
		private PixelScope.PixelScopeParameterProfile profile;
		private string url;

		/// <summary>Instance hook; nothing implements it.</summary>
		static partial void RegisterInstance(PageLoader instance);

		public bool GetIsBusy()
			=> isBusy;

		public void SetIsBusy(bool value)
			=> isBusy = value;

		public dk.LoadMode GetMode()
			=> mode;

		public void SetMode(dk.LoadMode value)
			=> mode = value;

		public string GetTitle()
			=> title;

		public void SetTitle(string value)
			=> title = value;

		public string GetCaption()
			=> caption;

		public void SetCaption(string value)
			=> caption = value;

		public string GetKey()
			=> key;

		public void SetKey(string value)
			=> key = value;

		public PixelScope.PixelScopeParameterProfile GetProfile()
			=> profile;

		public void SetProfile(PixelScope.PixelScopeParameterProfile value)
			=> profile = value;

		public string GetUrl()
			=> url;

		public void SetUrl(string value)
			=> url = value;

		/// <summary>
		/// Load leaves the profile and the URL untouched, so after Initialize and then Load this
		/// still reports the earlier profile.
		/// </summary>
		public bool HasProfile()
			=> GetProfile() != null;

		public void Load(dk.LoadMode loadMode, string loadTitle, string loadCaption, string loadKey)
		{
			SetIsBusy(true);
			SetMode(loadMode);
			// For example, Load(Manual, "A", "B", k) keeps "A" and "B", while any other mode
			// stores null for both.
			SetTitle(loadMode == dk.LoadMode.Manual ? loadTitle : null);
			SetCaption(loadMode == dk.LoadMode.Manual ? loadCaption : null);
			SetKey(loadKey);
		}

		public void Initialize(PixelScope.PixelScopeParameterProfile parameterProfile, string location)
		{
			// The check runs before any field changes, so a throw leaves the earlier state as it
			// was.
			if (parameterProfile == null)
			{
				throw new System.ArgumentNullException((string)GetResourceString(150264));
			}
			SetIsBusy(true);
			// The value stored is what ConvertValue returns, not the instance passed in.
			SetProfile((PixelScope.PixelScopeParameterProfile)ConvertValue(parameterProfile));
			SetUrl(location);
			SetMode(dk.LoadMode.Profile);
			SetTitle(null);
			SetCaption(null);
			// After this call, GetKey and GetUrl return the same string.
			SetKey(location);
		}

		public PageLoader()
		{
			InitializeRuntime();
			RegisterInstance(this);
		}

		internal static object GetResourceString(int id)
			=> Resources2.ResourceStrings.GetString(id);

		internal static object ConvertValue(object value)
			=> PixelScope.Serialization.ProfileSerializer.ParseProfileOrNull((PixelScope.PixelScopeParameterProfile)value);

		internal static void InitializeRuntime()
			=> Diagnostics2.Bootstrapper.Run();
	}
}
