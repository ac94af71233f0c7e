/*
 * Defines a physics path point, a positionable item whose constructor enables moving and rotating
 * but leaves scaling at the base default.
 */
using System;
using System.Reflection;
using Daldarix.Common.DataModel.DataModels.Interfaces;

namespace Daldarix.Common.DataModel.DataModels
{
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class PhysicsPointDataModel : PositionableDataModel, IPhysicsPointDataModel
    {
        public PhysicsPointDataModel()
        {
            IsMovable = true;
            IsRotatable = true;
        }
    }
}
