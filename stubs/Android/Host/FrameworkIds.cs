// Stand-in "OS": ids of the framework's own views ("android:id/…") that the app looks up by name.
using System.Collections.Generic;

namespace Android.Host
{
	public static class FrameworkIds
	{
		public const int SearchMagIcon = 0x01020300;
		public const int SearchPlate = 0x01020301;
		public const int SearchSrcText = 0x01020302;

		static readonly Dictionary<string, int> ids = new Dictionary<string, int>
		{
			["search_mag_icon"] = SearchMagIcon, ["search_plate"] = SearchPlate, ["search_src_text"] = SearchSrcText,
			["content"] = Android.Resource.Id.Content, ["paste"] = Android.Resource.Id.Paste,
		};

		public static int Get(string name) => ids.TryGetValue(name, out var id) ? id : 0;
	}
}
