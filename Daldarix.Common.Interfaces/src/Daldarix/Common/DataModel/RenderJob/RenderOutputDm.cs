/*
 * Serializable observable list of IOutputItemDm entries that also implements IRenderOutputDm and
 * carries a settable Checksum string, which stays null until assigned.
 */
using System;
using System.Reflection;
using Daldarix.Common;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.IO;
using Daldarix.LocalizationResources;
using JetBrains.Annotations;

namespace Daldarix.Common.DataModel.RenderJob;

[Obfuscation(Exclude = true)]
[Serializable]
public class RenderOutputDm : ObservableList<IOutputItemDm>, IRenderOutputDm
{
	public RenderOutputDm() { }
	public string Checksum { get; set; }
}
