#pragma warning disable 1591

namespace Ixnovik.Android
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
			
			// aapt resource value: 0x7f020000
			public const int Calendario_agenda = 2130837504;
			
			// aapt resource value: 0x7f020001
			public const int Clip_pendientes = 2130837505;
			
			// aapt resource value: 0x7f020002
			public const int Configuracion_general = 2130837506;
			
			// aapt resource value: 0x7f020003
			public const int Contactos_empresas = 2130837507;
			
			// aapt resource value: 0x7f020004
			public const int Estadisticas_resultados = 2130837508;
			
			// aapt resource value: 0x7f020005
			public const int Icono_actividades = 2130837509;
			
			// aapt resource value: 0x7f020006
			public const int Navegador_mapa = 2130837510;
			
			// aapt resource value: 0x7f020007
			public const int tag_background = 2130837511;
			
			// aapt resource value: 0x7f020008
			public const int tag_selected_background = 2130837512;
			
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
			
			// aapt resource value: 0x7f070000
			public const int MapArea = 2131165184;
			
			// aapt resource value: 0x7f070001
			public const int SearchItemsToggle = 2131165185;
			
			// aapt resource value: 0x7f070002
			public const int accept_proposal = 2131165186;
			
			// aapt resource value: 0x7f070003
			public const int address_edit_save = 2131165187;
			
			// aapt resource value: 0x7f070004
			public const int btnRefreshLocation = 2131165188;
			
			// aapt resource value: 0x7f070005
			public const int cancel_menu = 2131165189;
			
			// aapt resource value: 0x7f070006
			public const int complete_menu = 2131165190;
			
			// aapt resource value: 0x7f070007
			public const int content_frame = 2131165191;
			
			// aapt resource value: 0x7f070008
			public const int decline_proposal = 2131165192;
			
			// aapt resource value: 0x7f070009
			public const int drawer_item_image_icon = 2131165193;
			
			// aapt resource value: 0x7f07000a
			public const int drawer_item_title = 2131165194;
			
			// aapt resource value: 0x7f07000b
			public const int drawer_layout = 2131165195;
			
			// aapt resource value: 0x7f07000c
			public const int feed_mine_only = 2131165196;
			
			// aapt resource value: 0x7f07000d
			public const int left_drawer = 2131165197;
			
			// aapt resource value: 0x7f07000e
			public const int mapPin = 2131165198;
			
			// aapt resource value: 0x7f07000f
			public const int map_view = 2131165199;
			
			// aapt resource value: 0x7f070010
			public const int messages = 2131165200;
			
			// aapt resource value: 0x7f070011
			public const int new_appointment = 2131165201;
			
			// aapt resource value: 0x7f070012
			public const int new_company = 2131165202;
			
			// aapt resource value: 0x7f070013
			public const int notification_counter = 2131165203;
			
			// aapt resource value: 0x7f070014
			public const int pin_button_0 = 2131165204;
			
			// aapt resource value: 0x7f070015
			public const int pin_button_1 = 2131165205;
			
			// aapt resource value: 0x7f070016
			public const int pin_button_2 = 2131165206;
			
			// aapt resource value: 0x7f070017
			public const int pin_button_3 = 2131165207;
			
			// aapt resource value: 0x7f070018
			public const int pin_button_5 = 2131165208;
			
			// aapt resource value: 0x7f070019
			public const int pin_button_6 = 2131165209;
			
			// aapt resource value: 0x7f07001a
			public const int pin_button_8 = 2131165210;
			
			// aapt resource value: 0x7f07001b
			public const int pin_button_9 = 2131165211;
			
			// aapt resource value: 0x7f07001c
			public const int pin_button_c = 2131165212;
			
			// aapt resource value: 0x7f07001d
			public const int pin_button_pound = 2131165213;
			
			// aapt resource value: 0x7f07001e
			public const int pin_button_s = 2131165214;
			
			// aapt resource value: 0x7f07001f
			public const int progressBar = 2131165215;
			
			// aapt resource value: 0x7f070020
			public const int save_proposal = 2131165216;
			
			// aapt resource value: 0x7f070021
			public const int search = 2131165217;
			
			// aapt resource value: 0x7f070022
			public const int edit_menu = 2131165218;
			
			// aapt resource value: 0x7f070023
			public const int appointment_edit_save = 2131165219;
			
			// aapt resource value: 0x7f070024
			public const int search_add = 2131165220;
			
			// aapt resource value: 0x7f070025
			public const int search_company = 2131165221;
			
			// aapt resource value: 0x7f070026
			public const int separator = 2131165222;
			
			// aapt resource value: 0x7f070027
			public const int textDetail = 2131165223;
			
			// aapt resource value: 0x7f070028
			public const int timi_button = 2131165224;
			
			// aapt resource value: 0x7f070029
			public const int toolbar = 2131165225;
			
			// aapt resource value: 0x7f07003c
			public const int company_edit = 2131165244;
			
			// aapt resource value: 0x7f07003d
			public const int company_edit_save = 2131165245;
			
			// aapt resource value: 0x7f070041
			public const int contact_edit = 2131165249;
			
			// aapt resource value: 0x7f070042
			public const int contact_edit_save = 2131165250;
			
			// aapt resource value: 0x7f070046
			public const int contacts_new = 2131165254;
			
			// aapt resource value: 0x7f0700a7
			public const int new_opportunity = 2131165351;
			
			// aapt resource value: 0x7f0700a8
			public const int opportunity_edit = 2131165352;
			
			// aapt resource value: 0x7f0700a9
			public const int opportunity_edit_save = 2131165353;
			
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
			
			// aapt resource value: 0x7f040000
			public const int AddressEditView = 2130968576;
			
			// aapt resource value: 0x7f040001
			public const int AppointmentEditView = 2130968577;
			
			// aapt resource value: 0x7f040002
			public const int AppointmentInProgressView = 2130968578;
			
			// aapt resource value: 0x7f040003
			public const int AppointmentView = 2130968579;
			
			// aapt resource value: 0x7f040004
			public const int AppointmentsView = 2130968580;
			
			// aapt resource value: 0x7f040005
			public const int CompaniesView = 2130968581;
			
			// aapt resource value: 0x7f040006
			public const int CompanyEditView = 2130968582;
			
			// aapt resource value: 0x7f040007
			public const int CompanyView = 2130968583;
			
			// aapt resource value: 0x7f040008
			public const int ContactEditView = 2130968584;
			
			// aapt resource value: 0x7f040009
			public const int ContactView = 2130968585;
			
			// aapt resource value: 0x7f04000a
			public const int ContactsView = 2130968586;
			
			// aapt resource value: 0x7f04000b
			public const int DiagnosticsPage = 2130968587;
			
			// aapt resource value: 0x7f04000c
			public const int FeedView = 2130968588;
			
			// aapt resource value: 0x7f04000d
			public const int LoadData = 2130968589;
			
			// aapt resource value: 0x7f04000e
			public const int LoginView = 2130968590;
			
			// aapt resource value: 0x7f04000f
			public const int MapView = 2130968591;
			
			// aapt resource value: 0x7f040010
			public const int MyProgress = 2130968592;
			
			// aapt resource value: 0x7f040011
			public const int OpportunitiesView = 2130968593;
			
			// aapt resource value: 0x7f040012
			public const int OpportunityEditView = 2130968594;
			
			// aapt resource value: 0x7f040013
			public const int OpportunityView = 2130968595;
			
			// aapt resource value: 0x7f040014
			public const int PinInputView = 2130968596;
			
			// aapt resource value: 0x7f040015
			public const int ProposalEditView = 2130968597;
			
			// aapt resource value: 0x7f040016
			public const int ProposalView = 2130968598;
			
			// aapt resource value: 0x7f040017
			public const int SearchableListView = 2130968599;
			
			// aapt resource value: 0x7f040018
			public const int SettingsView = 2130968600;
			
			// aapt resource value: 0x7f040019
			public const int ShowPinView = 2130968601;
			
			// aapt resource value: 0x7f04001a
			public const int SplashScreen = 2130968602;
			
			// aapt resource value: 0x7f04001b
			public const int SuggestionAcceptView = 2130968603;
			
			// aapt resource value: 0x7f04001c
			public const int SuggestionView = 2130968604;
			
			// aapt resource value: 0x7f04001d
			public const int SuggestionsView = 2130968605;
			
			// aapt resource value: 0x7f04001e
			public const int TabBarView = 2130968606;
			
			// aapt resource value: 0x7f04001f
			public const int UserBreakInfoPage = 2130968607;
			
			// aapt resource value: 0x7f040020
			public const int drawer_list_item = 2130968608;
			
			// aapt resource value: 0x7f040021
			public const int feed_layout = 2130968609;
			
			// aapt resource value: 0x7f040022
			public const int listview_row_header_layout = 2130968610;
			
			// aapt resource value: 0x7f040023
			public const int listview_row_loading_layout = 2130968611;
			
			// aapt resource value: 0x7f040024
			public const int listview_separator = 2130968612;
			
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
			
			// aapt resource value: 0x7f0a0000
			public const int AppointmentsActions = 2131361792;
			
			// aapt resource value: 0x7f0a0001
			public const int AppointmentEdit = 2131361793;
			
			// aapt resource value: 0x7f0a0002
			public const int Companies = 2131361794;
			
			// aapt resource value: 0x7f0a0003
			public const int CompanyEdit = 2131361795;
			
			// aapt resource value: 0x7f0a0004
			public const int CompanyView = 2131361796;
			
			// aapt resource value: 0x7f0a0005
			public const int ContactEdit = 2131361797;
			
			// aapt resource value: 0x7f0a0006
			public const int ContactView = 2131361798;
			
			// aapt resource value: 0x7f0a0007
			public const int ContactsView = 2131361799;
			
			// aapt resource value: 0x7f0a0008
			public const int FeedActions = 2131361800;
			
			// aapt resource value: 0x7f0a0009
			public const int SearchableList = 2131361801;
			
			// aapt resource value: 0x7f0a000a
			public const int OpportunitiesView = 2131361802;
			
			// aapt resource value: 0x7f0a000b
			public const int OpportunityEdit = 2131361803;
			
			// aapt resource value: 0x7f0a000c
			public const int OpportunityView = 2131361804;
			
			// aapt resource value: 0x7f0a000d
			public const int address_edit = 2131361805;
			
			// aapt resource value: 0x7f0a000e
			public const int complete_menu = 2131361806;
			
			// aapt resource value: 0x7f0a000f
			public const int edit_cancel_menu = 2131361807;
			
			// aapt resource value: 0x7f0a0010
			public const int proposal = 2131361808;
			
			// aapt resource value: 0x7f0a0011
			public const int proposal_edit = 2131361809;
			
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
			
			// aapt resource value: 0x7f080000
			public const int menu_close = 2131230720;
			
			// aapt resource value: 0x7f080001
			public const int menu_open = 2131230721;
			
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
			
			// aapt resource value: 0x7f090000
			public const int MyTextViewStyleLabel = 2131296256;
			
			// aapt resource value: 0x7f090001
			public const int MyTextViewStyleReadOnly = 2131296257;
			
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
