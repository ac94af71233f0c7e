/*
 * Stores one attribute layer as a list of values. In indexed reference mode it also keeps a list
 * of positions into those values. GetData resolves an element either straight into Data or through
 * DataIndices, and IndexCount says how many elements can be looked up. Both modes are fixed by the
 * constructors, which create the lists and can presize them. MappingMode is stored but no shown
 * member reads it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Daldarix.Exchange.Scene.Types;

[DataContract(IsReference = true)]
[System.Reflection.Obfuscation(Exclude = true)]
public class LayerElementData<TData>
{
    [DataMember]
    public LayerMappingModeType MappingMode { get; private set; }

    [DataMember]
    public LayerReferenceModeType ReferenceMode { get; private set; }

    [DataMember]
    public List<TData> Data { get; private set; }

    [DataMember]
    public List<int> DataIndices { get; private set; }

    public int IndexCount
    {
        get
        {
            if (DataIndices != null)
            {
                return DataIndices.Count;
            }

            // Without indices, every stored value is its own element, so the value count is the
            // element count.
            return Data.Count;
        }
    }

    public TData GetData(int index)
    {
        if (ReferenceMode == LayerReferenceModeType.Direct)
        {
            return Data[index];
        }

        // Every reference mode except Direct comes here. For example, Data [red, blue] with
        // DataIndices [1, 1, 0] gives GetData(2) = red. DataIndices is only created for Indexed.
        return Data[DataIndices[index]];
    }

    public LayerElementData(LayerMappingModeType layerMappingMode, LayerReferenceModeType layerReferenceMode)
    {
        MappingMode = layerMappingMode;
        ReferenceMode = layerReferenceMode;

        if (layerReferenceMode == LayerReferenceModeType.Indexed)
        {
            DataIndices = new List<int>();
        }

        Data = new List<TData>();
    }

    public LayerElementData(LayerMappingModeType layerMappingMode, LayerReferenceModeType layerReferenceMode, int expectedDataCount)
        :
        this(layerMappingMode, layerReferenceMode)
    {
        Data.Capacity = expectedDataCount;
    }

    public LayerElementData(LayerMappingModeType layerMappingMode, LayerReferenceModeType layerReferenceMode, int expectedDataCount, int expectedIndexCount)
        :
        this(layerMappingMode, layerReferenceMode, expectedDataCount)
    {
        // In Direct mode there is no index list, so expectedIndexCount is ignored.
        if (DataIndices != null)
        {
            DataIndices.Capacity = expectedIndexCount;
        }
    }
}
