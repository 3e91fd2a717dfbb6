/*
 * Data shapes returned by the device service: a controller found on the line, a device system
 * summary, the outcome of a device function, and the payload of a scan event.
 */
using Configurator.Infrastructure.Enums;

namespace Configurator.Infrastructure.Models;

public class DeviceInfoModel
{
    public string DeviceSystem { get; set; }
    public string DeviceType { get; set; }
    public string SerialNumber { get; set; }
    public string NetworkAddress { get; set; }
    public string Driver { get; set; }
    public string Resource { get; set; }
    /// <summary>"1" online, "0" offline, "3" no description, "4" error.</summary>
    public string IsOnline { get; set; }
    public string Version { get; set; }
    public DeviceOptions Options { get; set; }
}

public class DeviceOptions
{
    public bool EnablePNU { get; set; }
}

/// <summary>
/// One entry of GetDeviceSystemInfo, listing all stored systems or only those found, as EnumStatus
/// selects.
/// </summary>
public class DeviceSystemInfo
{
    public string DeviceSystem { get; set; }
    public string DeviceType { get; set; }
    public string Version { get; set; }
    public DeviceOptions Options { get; set; }
}

/// <summary>
/// Returned by ResetAlarms, ResetToDefault and SyncTime.
/// </summary>
public class DeviceTaskReply
{
    public bool Status { get; set; }
    public string Message { get; set; }
}

/// <summary>
/// Sent with IDeviceService.ScanEvent.
/// </summary>
public class ScanEventArgs : EventArgs
{
    public ScanStatus Status { get; set; }
    public int Address { get; set; }
    public DeviceInfoModel Device { get; set; }
}
