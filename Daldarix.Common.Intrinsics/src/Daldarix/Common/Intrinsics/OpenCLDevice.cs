/*
 * Holds a fixed description of one OpenCL device: its name, vendor and vendor device id, plus a
 * device version and a driver version. Each version is kept both as a string and as separate major
 * and minor integers. The constructor copies every argument into a private field, and each getter
 * returns one field unchanged. No setters exist, so an instance cannot change after construction.
 */
using System.Runtime.CompilerServices;
using System.Security.Permissions;
namespace Daldarix.Common.Intrinsics
{
public class OpenCLDevice
{
private string _deviceName;

private string _vendor;

private uint _vendorDeviceId;

private string _deviceVersion;

private int _deviceVersionMajor;

private int _deviceVersionMinor;

private string _driverVersion;

private int _driverVersionMajor;

private int _driverVersionMinor;

/// <summary>
/// The version strings and their major and minor numbers are accepted as separate arguments and are
/// never checked against each other. A caller can therefore store a string such as "2.1" alongside
/// a major of 3 and a minor of 0, and the getters will report both as given.
/// </summary>
public OpenCLDevice(string deviceName, string vendor, uint vendorDeviceId, string deviceVersion, int deviceVersionMajor, int deviceVersionMinor, string driverVersion, int driverVersionMajor, int driverVersionMinor)
{
	_deviceName = deviceName;
	_vendor = vendor;
	_vendorDeviceId = vendorDeviceId;
	_deviceVersion = deviceVersion;
	_deviceVersionMajor = deviceVersionMajor;
	_deviceVersionMinor = deviceVersionMinor;
	_driverVersion = driverVersion;
	_driverVersionMajor = driverVersionMajor;
	_driverVersionMinor = driverVersionMinor;
}

public string GetDeviceName()
{
	return _deviceName;
}

public string GetVendor()
{
	return _vendor;
}

public uint GetVendorDeviceId()
{
	return _vendorDeviceId;
}

public string GetDeviceVersion()
{
	return _deviceVersion;
}

public int GetDeviceVersionMajor()
{
	return _deviceVersionMajor;
}

public int GetDeviceVersionMinor()
{
	return _deviceVersionMinor;
}

public string GetDriverVersion()
{
	return _driverVersion;
}

public int GetDriverVersionMajor()
{
	return _driverVersionMajor;
}

public int GetDriverVersionMinor()
{
	return _driverVersionMinor;
}
}

}
