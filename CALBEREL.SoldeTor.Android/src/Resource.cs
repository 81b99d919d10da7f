using System;
using Android.App;
using Android.Runtime;

namespace CALBEREL.SoldeTor.Android
{
	public partial class Resource
	{
		public partial class Attribute
		{
			/// <summary>
			/// Static constructor runs before first member access, so resource IDs are refreshed
			/// from the runtime before any lookup through this nested class.
			/// </summary>
			static Attribute ()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues ();
			}

			private Attribute ()
			{
			}
		}

		public class Boolean
		{
			
			// aapt resource value: 0x7f040000
			public const int abc_action_bar_embed_tabs = 2130968576;
			
			// aapt resource value: 0x7f040001
			public const int abc_config_actionMenuItemAllCaps = 2130968577;
			
			// aapt resource value: 0x7f040002
			public const int config_materialPreferenceIconSpaceReserved = 2130968578;
			
			// aapt resource value: 0x7f040003
			public const int is_tablet = 2130968579;
			
			// aapt resource value: 0x7f040004
			public const int mtrl_btn_textappearance_all_caps = 2130968580;
			
			/// <summary>
			/// Constants are inlined at compile time, so this refresh reaches only runtime field
			/// reads.
			/// </summary>
			static Boolean ()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues ();
			}
			
			/// <summary>
			/// Private constructor blocks instantiation; the class only holds IDs.
			/// </summary>
			private Boolean ()
			{
			}
		}
	}
}
