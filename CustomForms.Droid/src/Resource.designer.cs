#pragma warning disable 1591

namespace CustomForms.Droid
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource
	{
		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}

		public partial class Drawable
		{

			// aapt resource value: 0x7f020200
			public static int ic_modal_accept = 2130838016;

			// aapt resource value: 0x7f020201
			public static int ic_play_selector_24dp = 2130838017;

			// aapt resource value: 0x7f020202
			public static int ic_record_selector_24dp = 2130838018;

			// aapt resource value: 0x7f020203
			public static int ic_stop_selector_24dp = 2130838019;

			static Drawable()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Drawable()
			{
			}
		}

		public partial class Id
		{

			// aapt resource value: 0x7f070200
			public static int content_area = 2131165696;

			// aapt resource value: 0x7f070201
			public static int custom_form_action = 2131165697;

			// aapt resource value: 0x7f070202
			public static int custom_form_finish = 2131165698;

			// aapt resource value: 0x7f070203
			public static int custom_form_list_item_separator = 2131165699;

			// aapt resource value: 0x7f070204
			public static int custom_form_send_report = 2131165700;

			// aapt resource value: 0x7f070205
			public static int fragment_area = 2131165701;

			// aapt resource value: 0x7f070206
			public static int loading = 2131165702;

			// aapt resource value: 0x7f070207
			public static int main_toolbar = 2131165703;

			static Id()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Id()
			{
			}
		}

		public partial class Layout
		{

			// aapt resource value: 0x7f040200
			public static int custom_form_list_item_separator = 2130969088;

			// aapt resource value: 0x7f040201
			public static int custom_list_item_header = 2130969089;

			// aapt resource value: 0x7f040202
			public static int custom_navigation = 2130969090;

			// aapt resource value: 0x7f040203
			public static int custom_searchable_list_item = 2130969091;

			// aapt resource value: 0x7f040204
			public static int default_toolbar = 2130969092;

			// aapt resource value: 0x7f040205
			public static int list_empty_message = 2130969093;

			// aapt resource value: 0x7f040206
			public static int loading_item = 2130969094;

			static Layout()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Layout()
			{
			}
		}

		public partial class Menu
		{

			// aapt resource value: 0x7f0a0200
			public static int custom_form_actions = 2131362304;

			static Menu()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Menu()
			{
			}
		}

		public partial class String
		{

			// aapt resource value: 0x7f080200
			public static int cancel = 2131231232;

			// aapt resource value: 0x7f080201
			public static int not_enough_memory = 2131231233;

			// aapt resource value: 0x7f080202
			public static int select_item = 2131231234;

			static String()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private String()
			{
			}
		}

		public partial class Style
		{

			// aapt resource value: 0x7f090200
			public static int CustomFormsErrorMessage = 2131296768;

			static Style()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Style()
			{
			}
		}
	}
}
