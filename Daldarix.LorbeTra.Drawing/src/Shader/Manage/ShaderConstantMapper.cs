/*
 * Maps each shader constant name to an ordered list of value producers. ProduceConstant tries the
 * producers for a name in the order they were registered and stops at the first one that succeeds.
 */
using System.Collections.Generic;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.LorbeTra.Drawing.Shader.Base;
using Daldarix.LorbeTra.Drawing.Shader.Interfaces;

namespace Daldarix.LorbeTra.Drawing.Shader.Manage;

public class ShaderConstantMapper : IShaderConstantMapper
{
    private readonly Dictionary<string, List<IValueProducer>> productionMap = new Dictionary<string, List<IValueProducer>>();

    public void RegisterConstant(string constant, IValueProducer producer)
    {
        // Registering a name more than once is allowed. Each later producer is appended and is
        // tried only if the earlier ones return false.
        if (!productionMap.ContainsKey(constant))
        {
            productionMap.Add(constant, new List<IValueProducer>());
        }
        productionMap[constant].Add(producer);
    }

    public void RegisterConstant(string constant, ProductionDelegate productionDelegate)
    {
        RegisterConstant(constant, new DelegatedValueProducer(productionDelegate));
    }

    public bool ProduceConstant(string constantname,
            IShaderValueProductionContext shaderValueProductionContext)
    {
        if (productionMap.TryGetValue(constantname, out var producerList))
        {
            //
            // Check to see if this constant is even one that a sequence needs
            //
                
            //
            // Go through list until some producer has produced the desired
            // constant.
            //
            foreach (var producer in producerList)
            {
                if (producer.Produce(shaderValueProductionContext))
                {
                    return true;
                }
            }
        }

        // Returns false both when the name has no producers and when every producer for it
        // returned false.
        return false;
    }
}
