/*
 * Holds a fixed set of values describing one CUDA device: a name, the two parts of its compute
 * capability, three PCI identifiers and a 64-bit value. The constructor copies each argument into
 * a private field. Each getter returns one field unchanged. No setters exist, so the values cannot
 * change after construction.
 */
using System.Runtime.CompilerServices;
using System.Security.Permissions;
namespace Daldarix.Common.Intrinsics
{
public class CudaDevice
{
private string _deviceName;

private int _computeCapabilityMajorVersion;

private int _computeCapabilityMinorVersion;

private int _pciBusId;

private int _pciDeviceId;

private int _pciDomainId;

private long _luid;

/// <summary>
/// No argument is checked, so a null name or a negative identifier is stored and later returned as
/// given.
/// </summary>
public CudaDevice(string deviceName, int computeCapabilityMajorVersion, int computeCapabilityMinorVersion, int pciBusId, int pciDeviceId, int pciDomainId, long luid)
{
	_deviceName = deviceName;
	_computeCapabilityMajorVersion = computeCapabilityMajorVersion;
	_computeCapabilityMinorVersion = computeCapabilityMinorVersion;
	_pciBusId = pciBusId;
	_pciDeviceId = pciDeviceId;
	_pciDomainId = pciDomainId;
	_luid = luid;
}

public string GetDeviceName()
{
	return _deviceName;
}

public int GetComputeCapabilityMajorVersion()
{
	return _computeCapabilityMajorVersion;
}

public int GetComputeCapabilityMinorVersion()
{
	return _computeCapabilityMinorVersion;
}

public int GetPciBusId()
{
	return _pciBusId;
}

public int GetPciDeviceId()
{
	return _pciDeviceId;
}

public int GetPciDomainId()
{
	return _pciDomainId;
}

public long GetLuid()
{
	return _luid;
}
}

}
