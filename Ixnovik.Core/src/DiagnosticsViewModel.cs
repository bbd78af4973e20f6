/*
 * Uploads the app's database to a server for diagnostics, reporting upload progress as a
 * percentage and showing the result in an alert. Work starts as soon as the view model is created
 * and runs on a background task. The service first builds a zip file, and its size becomes the
 * denominator for progress events. Success or failure both end in an alert whose OK button closes
 * the screen.
 */
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Ixnovik.Core.Services;
using System;
using System.IO;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Cyroto.MvxPlugins.Net.Core;
using Cyroto.MvxPlugins.UI.Core;
using Cyroto.MvxPlugins.IO.Core;
using Ixnovik.Core.Shared;

namespace Ixnovik.Core
{
	public class DiagnosticsViewModel : BaseViewModel
	{
		/// <summary>
		/// Holds -1 when no percentage can be computed yet, which is also its starting value.
		/// Otherwise it is 0 to 100.
		/// </summary>
		public int Progress {
			get {
				return _progress;
			}
			set {
				_progress = value;
				RaisePropertyChanged (() => Progress);
			}
		}

		float FileSize { get; set; }

		int _progress;

		public DiagnosticsViewModel()
		{
			this.Progress = -1;
		}

		public override void OnCreate ()
		{
			base.OnCreate ();
			Task.Run (() => {
				Mvx.Trace ("Sending database to server");
				SegmentHelper.TrackEvent ("Envio de Diagnóstico Iniciado");
				var service = new SendDatabaseService();
				try {
					service.OnUploadProgress += Service_OnUploadProgress;
					service.CreateZipFile ();
					// The zip's length is read before uploading so that progress events have a
					// total to divide by.
					FileSize = Mvx.Resolve<IFile>().GetLength (service.DiagnosticsFilePath);
					service.UploadData ();
					SendDatabaseCallback (true);
				} catch (Exception ex) {
					Mvx.Error ("Could not send database: " + ex);
					SendDatabaseCallback (false);
				} finally {
					// Unsubscribes whether the upload succeeded or failed.
					service.OnUploadProgress -= Service_OnUploadProgress;
				}

			});
		}

		/// <summary>
		/// An empty file or nothing sent yet gives -1 and avoids dividing by zero. For example, 512
		/// of 2048 bytes sent gives 100 * 512 / 2048 = 25.
		/// </summary>
		void Service_OnUploadProgress (object sender, UploadProgressEventArgs e)
		{
			if (FileSize < 1 || e.TotalSent < 1) {
				Progress = -1;
				return;
			}
			Progress = (int) (100 * e.TotalSent / FileSize);
		}

		void SendDatabaseCallback (bool success)
		{
			IAlertDialogBuilder builder = Mvx.Resolve<IAlertDialogBuilder> ();
			var alert = builder.Create ();
			if (success) {
				alert.Message = Localization.LocalizeText ("send_diagnostics_success");
			} else {
				alert.Message = Localization.LocalizeText ("send_diagnostics_failure");
			}

			alert.NeutralButton = new AlertAction (Localization.LocalizeText ("ok"), Close);

			builder.Show (alert);
			// Sends the outcome as a property, so successful and failed uploads are tracked by the
			// same event.
			SegmentHelper.TrackEvent ("Envio de Diagnóstico Finalizado", new Segment.Model.Properties {
				{ "Sucesso" , success }
			});
		}

		void Close()
		{
			this.Close (this);
		}
	}
}
