/*
 * Enumerates share kinds as flags: the values 0 to 3 name a kind, and Special sets the top bit.
 */
using System;
using System.Reflection;

namespace Daldarix.Common.Asset.Repository
{
	/// <summary>
	/// Summary description for NetworkShareType.
	/// </summary>
	[Flags]
	[Obfuscation( Exclude = true )]
	public enum NetworkShareType
	{
		Disk    = 0        ,
		Printer = 1        ,
		Device  = 2        ,
		IPC     = 3        ,
		Special = unchecked( ( int ) 0x80000000 )
	}
}
