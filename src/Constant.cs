/*
 * Gathers the app's shared constants: GA screen names, event categories, actions and labels,
 * interface labels, database and data file names, a page size, and preference keys. The values are
 * compile-time constants. Several of them share the same text across groups, so a recorded value
 * alone does not always show which constant produced it.
 */
namespace GaldaLin.TouchApp.Viewer
{
	static class Constant
	{
		#region GA Constants

		/// <summary>
		/// GA screen names. GA_PUSHLIST reads "Messages", the same text as GA_ACTION_MSG and
		/// MESSAGES_LABEL.
		/// </summary>
		public const string GA_CHOOSEPREVIEW = "Choose Preview";
		public const string GA_MAIN			= "Main";
		public const string GA_SETTINGS		= "Settings";
		public const string GA_DISABLED		= "Disabled";
		public const string GA_PUSHLIST		= "Messages";
		public const string GA_PUSH			= "Push";
		public const string GA_FAVORITES    = "Favorites";
		public const string GA_CUSTOM_SEARCH = "Custom Search";
		public const string GA_CUSTOM_SEARCH_TERM = "Custom Search Term";

		/// <summary>
		/// GA event categories. GA_CAT_CP and GA_CAT_MAIN repeat the text of GA_CHOOSEPREVIEW and
		/// GA_MAIN.
		/// </summary>
		public const string GA_CAT_CP		= "Choose Preview";

		public const string GA_CAT_MAIN		= "Main";
		public const string GA_CAT_FOOT		= "Footer";
		public const string GA_CAT_SETTINGS = "Settings";
		public const string GA_CAT_PUSH		= "Push";
		public const string GA_CAT_LANDPAGE	= "Landing Page";
		public const string GA_CAT_FIRSTLOAD = "App Downloaded";

		/// <summary>
		/// GA actions. GA_ACTION_CHOOSE repeats "Choose Preview", and GA_ACTION_FAVORITE repeats
		/// the text of GA_FAVORITES.
		/// </summary>
		public const string GA_ACTION_SUBMIT = "Submit";
		public const string GA_ACTION_DEMO	 = "Demo";
		public const string GA_ACTION_LOADED = "Page Load";
		public const string GA_ACTION_APPLOAD = "First Load";
		public const string GA_ACTION_URL	 = "URL";
		public const string GA_ACTION_EXT	 = "Ext URL";
		public const string GA_ACTION_MAP	 = "Map";
		public const string GA_ACTION_EMAIL	 = "Email";
		public const string GA_ACTION_MSG	 = "Messages";
		public const string GA_ACTION_TEL	 = "Telephone";
		public const string GA_ACTION_CAM    = "Camera";
		public const string GA_ACTION_APPSHARE = "AppShare";
		public const string GA_ACTION_VIDEO  = "Video View";
		public const string GA_ACTION_TENANTLIST = "Tenant List";
		public const string GA_ACTION_UNKNOWN = "Unknown Action";
		public const string GA_ACTION_UPAPP = "Update App";
		public const string GA_ACTION_UPCACHE = "Update Cache";
		public const string GA_ACTION_CLEAR = "Cache Cleared";
		public const string GA_ACTION_CHOOSE = "Choose Preview";
		public const string GA_ACTION_FAVORITE = "Favorites";
		public const string GA_ACTION_TENANT = "Select";
		public const string GA_ACTION_SHARE	 = "Shared Push";
		public const string GA_ACTION_DELETE = "Deleted Push";
		public const string GA_ACTION_NOTIFIED = "Received Push";
		public const string GA_ACTION_VIEWED = "Viewed Push";
		public const string GA_ACTION_GEOPUSH = "Geo Radius";
		public const string GA_ACTION_MT_PUSHCAT_UNSUB = "MT Category Unsub";
		public const string GA_ACTION_PUSHCAT_UNSUB = "Category Unsub";
		public const string GA_ACTION_MT_PUSHCAT_SUB = "MT Category Sub";
		public const string GA_ACTION_PUSHCAT_SUB = "Category Sub";

        /// <summary>
        /// GA_ACTION_CAM_CAM reads "Camera", the same as GA_ACTION_CAM above.
        /// </summary>
        public const string GA_ACTION_CAM_SHARE = "Share";
        public const string GA_ACTION_CAM_SEND = "Send";
        public const string GA_ACTION_CAM_CAM = "Camera";
        public const string GA_ACTION_CAM_GAL = "Gallery";

		/// <summary>
		/// Further GA names for single user operations such as rating, refreshing, sending SMS and
		/// adding or editing favorites.
		/// </summary>
		public const string GA_RATE_APP = "Rate";
		public const string GA_WEBKIT_TOGGLE = "Webkit Toggled";
		public const string GA_EDIT_FAV = "Edit Favorite";
		public const string GA_REFRESH = "Refresh";
		public const string GA_SMS = "SMS";
		public const string GA_ADD_FAV = "Add Favorite";
		public const string GA_SEARCH_APP = "Search App";

		public const string GA_CACHE_TOGGLED = "Cache Toggled";

		public const string GA_SEARCH_TENANT = "Search Tenant";

		/// <summary>
		/// GA labels, kept separate from the category and action names.
		/// </summary>
		public const string GA_LBL_PREVIEW_DOWNLOAD = "Preview Download";

		public const string GA_LBL_HOME_LOAD = "HomePage Load";


		#endregion

		/// <summary>
		/// Text used as interface labels; MASTER_NAME gives the name "Master".
		/// </summary>
		public const string MESSAGES_LABEL = "Messages";
		public const string CHOOSE_TENANT_LABEL = "Choose Tenant";
		public const string WALKTHROUGH_LABEL = "Walkthrough";
		public const string TENANT_HEADER_LABEL = "Tenant";
		public const string MASTER_NAME = "Master";
		public const string SHARE_LABEL = "Share";

		public const string ABOUT_LABEL = "About";
		public const string PUSHCAT_LABEL = "Notification Categories";

		/// <summary>
		/// File names for the push log, tenant and favorite databases and a JSON file, plus ".dat"
		/// as a default suffix.
		/// </summary>
		public const string PushDBFileName = "PushLog.db";
		public const string TenantDBFileName = "tenants.db";
		public const string FavoriteDBFileName = "favorites.db";

		public const string GDPrefsFileName = "gdprefs.json";
		public const string DefaultGenFileNameSuffix = ".dat";

		public const string DATA_FOLDER_NAME = "data";

		public const string VIDEO_FILENAME = "companyvideo_218673981370.mp4";

		/// <summary>
		/// Page size, 50 items.
		/// </summary>
		public const int PAGE_SIZE = 50;

		/// <summary>
		/// Key strings for stored preferences, distinct from the preferences file name held in
		/// StaticValues.
		/// </summary>
		public const string PREF_USER_CACHE_ENABLED = "cache.user.enabled";
		public const string PREF_PUSHLOG_NEXT_FETCH = "next_pushlog_fetch_time";

		public const string PREF_PUSHCAT_NEXT_FETCH = "next_pushcat_fetch_time";

		public const string PREF_TOUR_SHOWN = "tour_shown";

		public const string PREF_TENANT_NEXT_FETCH = "next_tenant_fetch_time";
		public const string PREF_CURRENT_TENANT = "current_tenant";
		public const string PREF_CURRENT_TENANT_SPLASH_URL = "current_splash_url";
		public const string PREF_TENANT_SPLASH_LOCATION = "tenant_splash_Location";

		public const string PREF_KEY_WEBVIEW_REFRESH = "KEY_WEBVIEW_REFRESH";

		public const string PREF_NEXT_INFO_CHECK_KEY = "next_appinfo_check";

		/// <summary>
		/// PREF_CHOOSE_TENANT_VERB ends with a space, so appending a name to it gives, for example,
		/// "Choose Master".
		/// </summary>
		public const string PREF_CHOOSE_TENANT_VERB = "Choose ";
		public const string CHOOSE_TENANT_MESSAGE_KEY = "Message";
		public const string CHOOSE_TENANT_STATUS_KEY = "Status";

		public const string FIRST_TIME_LOADED = "First Load";

		public const string PREF_USE_WEKBKIT = "Use_Webkit";
		public const string SHOW_CONTACT_MESSAGE = "Show Contact Message";

		/// <summary>
		/// Footer identifiers, in lower case unlike most other values here.
		/// </summary>
		public const string PUSH_CAT_FOOTER = "pushcat";
		public const string RATE_FOOTER = "rate";

	}
}
