/*
 * Mirrors members of the static System.IO.File class as an interface, covering existence checks,
 * stream opening, copy, move, delete, timestamps and attributes.
 */
using System;
using System.IO;

namespace Daldarix.Common.Interfaces.System;

[global::System.Reflection.Obfuscation(Exclude = true)]
public interface IFileOperations
{
	bool Exists(string path);
	/// <summary>
	/// Each member returning a FileStream hands an open stream to the caller, who disposes it.
	/// </summary>
	FileStream Create(string path);
	FileStream OpenRead(string path);
	FileStream OpenWrite(string path);
	FileStream Open(string path, FileMode mode, FileAccess access);
	void Copy(string sourceFileName, string destFileName);
	void Copy(string sourceFileName, string destFileName, bool overwrite);
	void Move(string sourceFileName, string destFileName);
	void Delete(string path);
	DateTime GetCreationTime(string path);
	DateTime GetLastWriteTime(string path);
	void SetAttributes(string path, FileAttributes fileAttributes);
}
