/*
 * Builds a device identifier and a fingerprint of app and OS versions, and keeps both in
 * IxnovikInfo settings. SetupDeviceId does its work only once, since it returns as soon as a
 * device_id setting exists; it stores the fingerprint at the same time. CheckDeviceInfoUpdate
 * later compares the stored fingerprint with the current one, flags any change and saves the new
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Mirevo.MvxPlugins.Application;
using Cirrious.CrossCore;
using Ixnovik.Core.Shared;

namespace Ixnovik.Core
{
	public class DeviceInfoService
	{
		private static string DeviceInfo
		{
			get { return IxnovikInfo.GetSetting<string> ("device_info"); }
			set { IxnovikInfo.SetSetting <string> ("device_info", value); }
		}

		internal static void SetupDeviceId()
		{
			if (IxnovikInfo.ContainsSetting("device_id"))
				return;

			var device = Mvx.Resolve<IDevice>();
			string serial = "";
			try
			{
				serial = device.SerialNumber;
			}
			catch (Exception e)
			{
				Mvx.Warning("Could not get device serial number or id. Using fallback GUID: " + e.ToString());
			}

			// A 36-character GUID serial is compacted. An empty serial, or one longer than 23
			// characters, is replaced by a random GUID. Any other serial is kept as is.
			if (serial != null && serial.Length == 36 && IsGuidString(serial))
				serial = FormatGuidString(serial);
			else if (string.IsNullOrEmpty(serial) || serial.Length > 23)
				serial = MakeGuidString();

			IxnovikInfo.DeviceId = serial;
			DeviceInfo = CurrentDeviceInfo;
		}


		private static string MakeGuidString()
		{
			return FormatGuidString(Guid.NewGuid().ToByteArray());
		}

		private static bool IsGuidString(string guid)
		{
			Regex isGuid = new Regex(@"^[A-F0-9]{8}-[A-F0-9]{4}-[A-F0-9]{4}-[A-F0-9]{4}-[A-F0-9]{12}$", RegexOptions.IgnoreCase);
			return isGuid.IsMatch(guid);
		}

		private static string FormatGuidString(string guid)
		{
			return FormatGuidString(ConvertHexStringToByteArray(guid.Replace("-", "")));
		}

		/// <summary>
		/// Worked example: for 16 GUID bytes, the first byte becomes two hex digits and the other
		/// 15 bytes become 20 base64 characters with no padding, 22 in all. Then '+' and '/' are
		/// swapped for '-' and '_'.
		/// </summary>
		private static string FormatGuidString(byte[] bytes)
		{
			string prefix = BitConverter.ToString(bytes.Take(1).ToArray());
			string suffix = Convert.ToBase64String(bytes.Skip(1).ToArray());
			return prefix + suffix.Replace("+", "-").Replace("/", "_");
		}

		private static byte[] ConvertHexStringToByteArray(string hexString)
		{
			// Expects an even count of hex digits; for example, the 32 digits of a GUID without
			// dashes give 16 bytes.
			byte[] data = new byte[hexString.Length / 2];
			for (int i = 0; i < hexString.Length; i += 2)
			{
				data[i / 2] = Convert.ToByte(Convert.ToInt32(hexString.Substring(i, 2), 16));
			}
			return data;
		}
			
		public static void AddDeviceRegistrationParameters(Dictionary<string, string> p)
		{
			SetupDeviceId();

			var device = Mvx.Resolve<IDevice>();
			var app = Mvx.Resolve<IApplication>();
			p["device_id"] = IxnovikInfo.DeviceId;
			p["app_version"] = app.VersionName;
			p["app_build"] = app.VersionCode.ToString();
			p["os"] = device.Platform;
			p["os_version"] = device.OsVersion;
		}

		public static void CheckDeviceInfoUpdate()
		{
			var deviceInfo = DeviceInfo;
			if (CurrentDeviceInfo != deviceInfo)
			{
				IxnovikInfo.DeviceInfoUpdated = true;
				DeviceInfo = CurrentDeviceInfo;
			}
		}

		private static string CurrentDeviceInfo
		{
			get
			{
				var device = Mvx.Resolve<IDevice>();
				var app = Mvx.Resolve<IApplication>();
				// Joined as VersionName|VersionCode|Platform|OsVersion, so any change in app or OS
				// version changes the stored string.
				string[] tokens = { app.VersionName, app.VersionCode.ToString(), device.Platform, device.OsVersion };
				return string.Join("|", tokens);
			}
		}
	}
}
