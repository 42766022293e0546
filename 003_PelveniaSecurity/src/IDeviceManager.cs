using System.Collections.Generic;
using Pelvenia.Common.Security.Model;

namespace Pelvenia.Security
{
  /// <summary>
  /// Contract for the registered devices. A device is keyed by its token string, and adding a
  /// device whose token already exists replaces that entry rather than creating a duplicate.
  /// </summary>
  public interface IDeviceManager
  {
    /// <summary>
    /// Returns the device information for a given device Id.
    /// </summary>
    /// <param name="deviceToken">The device Id.</param>
    /// <returns>Returns the device information for the device Id.</returns>
    DeviceToken GetDeviceInformation(string deviceToken);

    /// <summary>
    /// Gets a list of all device.
    /// </summary>
    /// <returns>A list of all devices in the system</returns>
    List<DeviceToken> GetDeviceList();

    /// <summary>
    /// Adds or updates a device.
    /// </summary>
    /// <param name="deviceInfo">The device information.</param>
    void AddOrUpdateDevice(DeviceToken deviceInfo);

    /// <summary>
    /// Deletes the device.
    /// </summary>
    /// <param name="deviceToken">The device Id.</param>
    void DeleteDevice(string deviceToken);
  }
}
