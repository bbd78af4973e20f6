using System;

namespace Mirevo.MvxPlugins.Application
{
    /// <summary>
    /// Interface for the Device plugin, used to interact with the Device
    /// </summary>
    public interface IDevice
	{
        /// <summary>
        /// Gets the phone serial number
        /// </summary>
	    string SerialNumber { get; }

        /// <summary>
        /// Gets the UDID of the device
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Gets the device model
        /// </summary>
        string Model { get; }

        /// <summary>
        /// Gets the OS Version of the device
        /// </summary>
        string OsVersion { get;  }

        /// <summary>
        /// Gets the platform of the device
        /// </summary>
        string Platform { get; }

        /// <summary>
        /// Gets the current battery level
        /// </summary>
	    float BatteryLevel { get; }

        /// <summary>
        /// Gets the current language
        /// </summary>
        string Language { get; }

        /// <summary>
        /// Event called when the GPS is changed (either enabled, disabled)
        /// </summary>
        event EventHandler<bool> LocationServiceChanged;

        /// <summary>
        /// Checks if the location service is enabled
        /// </summary>
        bool LocationEnabled { get; }

        /// <summary>
        /// Gets the IMEIs of the device
        /// </summary>
        string[] Imeis { get; }

        /// <summary>
        /// Gets the available memory (RAM)
        /// </summary>
        long AvailableMemory { get; }

        /// <summary>
        /// Gets the total memory (RAM)
        /// </summary>
        long TotalMemory { get; }
    }
}
