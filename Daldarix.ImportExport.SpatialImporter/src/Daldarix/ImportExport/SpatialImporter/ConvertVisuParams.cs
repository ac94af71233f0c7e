using System;
using System.Collections.Generic;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Types;

namespace Daldarix.ImportExport.SpatialImporter
{
	/// <exclude/>
    public class ConvertVisuParams
	{
	    /// <exclude/>
	    public SceneNode Parent;
	    /// <exclude/>
	    public Float4 Color;
	    /// <exclude/>
	    public Dictionary<Float4, MaterialData> ColorToMaterialDict;
	    /// <exclude/>
	    public Dictionary<string, MaterialData> MaterialNameToMaterialDict;
	    /// <exclude/>
	    public Dictionary<string, int> MaterialNames;
	    /// <exclude/>
	    public Dictionary<string, int> NodeNames;
	    /// <exclude/>
	    public Tuple<MaterialData, bool> CurrentMaterial;
	    /// <exclude/>
	    public ILog Log;
    }
}
