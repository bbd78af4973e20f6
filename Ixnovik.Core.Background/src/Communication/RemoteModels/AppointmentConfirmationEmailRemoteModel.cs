/*
 * Builds the outgoing message for an AppointmentConfirmationEmail; the model uses "-" as its
 * resource name, skips initial sync and expects no publish response.
 */
using System;
using Newtonsoft.Json.Linq;
using Cirrious.CrossCore;
using Ixnovik.Core.DataModel;

namespace Ixnovik.Core.Background.Communication.RemoteModels
{
	public class AppointmentConfirmationEmailRemoteModel : RemoteModel<AppointmentConfirmationEmail>
	{
		public AppointmentConfirmationEmailRemoteModel() : base("-") {
			MessageType = "SEND_APPOINTMENT_CONFIRMATION_EMAIL";
			SkipInitialSync = true;
			ExpectsPublishResponse = false;
		}

		/// <summary>
		/// Produces a flat object instead of the base fields layout. A null Name or Email is sent
		/// as an empty string, and any other argument type throws ArgumentException.
		/// </summary>
		public override JObject Serialize (object obj)
		{
			if (obj is AppointmentConfirmationEmail)
			{
				var appConfEmail = obj as AppointmentConfirmationEmail;
				var result = new JObject ();
				result ["message_type"] = MessageType;
				result ["appointment"] = appConfEmail.GlobalAppointmentId;
				result ["name"] = appConfEmail.Name ?? "";
				result ["email"] = appConfEmail.Email ?? "";
				return result;
			}

			throw new ArgumentException ();
		}
	}
}
