/*
 * Holds a Uri to an IES profile, marked [Serializable].
 */
using System;

namespace Daldarix.Exchange.Scene.Types;

[Serializable]
[System.Reflection.Obfuscation(Exclude = true)]
public class IesProfileData
{
    public Uri IesUri { get; set; }
}
