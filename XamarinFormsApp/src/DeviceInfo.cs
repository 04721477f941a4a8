/// <summary>
/// Immutable set of device details; GetDeviceInfoString writes each of its properties into the
/// device report.
/// </summary>
public record DeviceInfo(string DeviceId, string Platform, string OsVersion, string DeviceType, string DeviceModel, string Manufacturer, string ProcessorModel)
{
}
