/*
 * Pairs a URI with the scene node that refers to it, as a plain settable record.
 */
using Daldarix.Exchange.Scene;
using System;
using System.Reflection;

namespace Daldarix.Common.Interfaces.Import;

[Obfuscation(Exclude = true)]
public class ReferencePair
{
    public Uri Uri { get; set; }
    public SceneNodeId ReferringNode { get; set; }
}
