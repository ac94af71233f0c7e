/*
 * Two event payloads: raw HDR float pixels with their width and height, or an HDR file name with a
 * production flag.
 */
using System;

namespace Daldarix.Common.Interfaces;

public class HdrRawUpdateEventArgs : EventArgs
{
	public float[] ImageData { get; set; }
	public int     Width     { get; set; }
	public int     Height    { get; set; }
}

public class HdrFileUpdateEventArgs : EventArgs
{
	public string Filename     { get; set; }
	public bool   IsProduction { get; set; }
}
