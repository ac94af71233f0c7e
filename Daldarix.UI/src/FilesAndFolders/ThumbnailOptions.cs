/*
 * Bit flags for thumbnail requests that can be combined with bitwise OR.
 */
using System;

namespace Daldarix.UI.FilesAndFolders;

[Flags]
public enum ThumbnailOptions
{
	None = 0,
	BiggerSizeOk = 1,
	InMemoryOnly = 2,
	IconOnly = 4,
	ThumbnailOnly = 0x8,
	InCacheOnly = 0x10
}
