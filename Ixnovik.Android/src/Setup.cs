/*
 * MvvmCross bootstrap for the Android app. It creates the core App, loads plugins, registers
 * platform implementations and custom binding targets, and supplies the view presenter. As its
 * last step, it tells the IxnovikApplication that launching has finished. MvxAndroidSetup calls
 * these overrides during startup, and most of them call their base after adding their own entries.
 */
using Android.OS;
using Android.OS.Storage;
using Android.Views;
using Android.Widget;
using CustomForms.Core.Extensions;
using CustomForms.Droid;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Plugins;
using Cirrious.MvvmCross.Binding.Bindings.Target;
using Cirrious.MvvmCross.Binding.Bindings.Target.Construction;
using Cirrious.MvvmCross.Droid.Platform;
using Cirrious.MvvmCross.Droid.Views;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Ixnovik.Android.BackgroundServices;
using Ixnovik.Android.Services.JobServices;
using Ixnovik.Core;
using System;
using MViews=Android.Views;

namespace Ixnovik.Android
{
	public class Setup : MvxAndroidSetup
	{
		public Setup(global::Android.Content.Context applicationContext) : base(applicationContext) { }

		protected override IMvxApplication CreateApp()
		{
			Mvx.Trace ("Setup - CREATING APP");
			return new Core.App();
		}

		public override void InitializeSecondary()
		{
			base.InitializeSecondary ();
			// Registered as a type rather than a singleton, so each resolve creates a new
			// CustomForm.
			Mvx.RegisterType<ICustomForm, CustomForms.Droid.CustomForm>();
			// API level 26 is Android 8.0, which limits background services. From that level on,
			// the job-service implementation is registered instead.
			if ((int)Build.VERSION.SdkInt < 26)
			{
				// ConstructAndRegisterSingleton builds the instance now, so its constructor runs
				// during setup.
				Mvx.ConstructAndRegisterSingleton <Core.IBackgroundService, BackgroundServices.BackgroundService>();
			} 
			else
			{
				Mvx.ConstructAndRegisterSingleton <Core.IBackgroundService, BackgroundJobService>();
			}
		}

		public override void LoadPlugins(IMvxPluginManager pluginManager)
		{
			pluginManager.EnsurePluginLoaded<Cirrious.MvvmCross.Plugins.File.PluginLoader>();
			
			pluginManager.EnsurePluginLoaded<Cirrious.MvvmCross.Plugins.ResourceLoader.PluginLoader>();
			
			pluginManager.EnsurePluginLoaded<Cirrious.MvvmCross.Plugins.Json.PluginLoader>();
			pluginManager.EnsurePluginLoaded<Cirrious.MvvmCross.Plugins.JsonLocalisation.PluginLoader>();

			pluginManager.EnsurePluginLoaded<Cirrious.MvvmCross.Plugins.Messenger.PluginLoader>();
	        pluginManager.EnsurePluginLoaded<Cirrious.MvvmCross.Plugins.Location.PluginLoader>();
	        pluginManager.EnsurePluginLoaded<Cirrious.MvvmCross.Plugins.DownloadCache.PluginLoader>();
	        
	        // Loads the plugin whose namespace holds the ISettings interface that LocationService
	        // and MqttService probe before doing any work.
	        pluginManager.EnsurePluginLoaded<Mirevo.MvxPlugins.Settings.PluginLoader>();
	        pluginManager.EnsurePluginLoaded<Mirevo.MvxPlugins.Connectivity.PluginLoader>();
			pluginManager.EnsurePluginLoaded<Mirevo.MvxPlugins.Application.PluginLoader>();
	        
	        pluginManager.EnsurePluginLoaded<Cyroto.MvxPlugins.Net.PluginLoader>();
			pluginManager.EnsurePluginLoaded<Cyroto.MvxPlugins.IO.PluginLoader>();
	        pluginManager.EnsurePluginLoaded<Cyroto.MvxPlugins.UI.PluginLoader>();
	        pluginManager.EnsurePluginLoaded<Cyroto.MvxPlugins.Extensions.PluginLoader>();
	        pluginManager.EnsurePluginLoaded<Cyroto.MvxPlugins.Location.PluginLoader>();
	        pluginManager.EnsurePluginLoaded<Cyroto.MvxPlugins.Telephony.PluginLoader>();
			
	        pluginManager.EnsurePluginLoaded<Mqtt.Plugin.M2Mqtt.PluginLoader>();

			base.LoadPlugins (pluginManager);
		}

		protected override void FillTargetFactories (IMvxTargetBindingFactoryRegistry registry)
		{
			// Each entry maps a binding property name on the given view type to a custom target
			// binding class.
			registry.RegisterCustomBindingFactory<MViews.View> ("BackgroundColor", (view) =>
			                                                    new Bindings.ViewBinding (view));
			registry.RegisterCustomBindingFactory<ImageView> ("ImageResource", imageView =>
			                                                  new Bindings.ImageViewBinding (imageView));
			registry.RegisterCustomBindingFactory<EditText> ("Error", edit =>
			                                                      new Bindings.TextViewBinding (edit));
			// Both TagLayout property names use the same TagLayoutBinding class.
			registry.RegisterCustomBindingFactory<TagLayout> ("TagsSource", tagLayout =>
			                                                      new Bindings.TagLayoutBinding (tagLayout));
			registry.RegisterCustomBindingFactory<TagLayout> ("TagAttributionsSource", tagLayout =>
			                                                      new Bindings.TagLayoutBinding (tagLayout));
			registry.RegisterCustomBindingFactory<ProgressBar> ("Progress", pb =>
			                                                    new Bindings.ProgressBarPrimaryBinding(pb));
			registry.RegisterCustomBindingFactory<ProgressBar> ("Secondary", pb =>
			                                                    new Bindings.ProgressBarSecondaryBinding(pb));

			base.FillTargetFactories (registry);
		}
		

		
		/// <summary>
		/// Runs after the rest of setup, so the application callback sees the registrations made
		/// above.
		/// </summary>
		protected override void InitializeLastChance ()
		{
			base.InitializeLastChance ();

			// Any exception from the callback is logged, so a failure there does not abort setup.
			try
			{
				if (ApplicationContext == null)
				{
					Mvx.Error ("APPLICATION CONTEXT IS NULL!");
				}
				else if (ApplicationContext is IxnovikApplication)
				{
					(ApplicationContext as IxnovikApplication).OnFinishedAppLaunching ();
				}
				else
				{
					Mvx.Error ("APPLICATION CONTEXT ISN'T IxnovikApplication!");
				}

			}
			catch (Exception e)
			{
				Mvx.Error ("Something was gone wrong when finishing launching the app " + e);
			}
		}

		protected override IMvxAndroidViewPresenter CreateViewPresenter ()
		{ 
			// The presenter turns view model navigation requests into Android views.
			return new DroidPresenter ();
		}
	}
}
