/*
 * Declares the per-view manipulation context: object creation, decal helpers and knob actors, each
 * resolved through an Implementation attribute naming its concrete type. IMainViewContext takes it
 * in through its base list.
 */
using System.Reflection;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Manipulate;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.LorbeTra.Manipulate.Knob;
using Daldarix.LorbeTra.Manipulate.Manage;

namespace Daldarix.Rendering.ApplicationLayer.Contexts;

[Obfuscation(Exclude = true)]
public interface INeurayManipulateViewContext
{
    [Implementation(typeof(ObjectCreationManager))]
    IObjectCreationManager ObjectCreationManager { get; }

    [Implementation(typeof(DecalHelpers))]
    IDecalHelpers DecalHelpers { get; }

    /// <summary>
    /// KnobActorManager is the only member here that also carries the SingleInstancePerParent
    /// creation rule.
    /// </summary>
    [Build(CreationRules.SingleInstancePerParent), Implementation(typeof(KnobActorManager))]
    IKnobActorManager KnobActorManager { get; }

    [Implementation(typeof(KnobMotionActor))]
    IKnobMotionActor KnobMotionActor { get; }

    [Implementation(typeof(KnobViewCommandActor))]
    IKnobViewCommandActor KnobViewCommandActor { get; }

    [Implementation(typeof(KnobActionActor))]
    IKnobActionActor KnobActionActor { get; }
}
