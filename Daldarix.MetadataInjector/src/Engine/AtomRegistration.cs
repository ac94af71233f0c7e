/*
 * Pairs one numeric atom type code with the class that represents it, plus an optional condition
 * that decides for each candidate atom whether that class may be used.
 */
using System;
using Daldarix.MetadataInjector.Engine.Strategies;
using Daldarix.MetadataInjector.ExtensionMethods;
using Daldarix.MetadataInjector.Models;

namespace Daldarix.MetadataInjector.Engine {
    public class AtomRegistration {
        private readonly IMetadataCondition _condition;
        private readonly ConditionData _data;

        public AtomRegistration(uint key, Type atomType, IMetadataCondition condition = null, ConditionData data = null) {
            _condition = condition;
            _data = data;
            Key = key;
            AtomType = atomType;
        }

        public AtomRegistration(string key, Type atomType, IMetadataCondition condition = null, ConditionData data = null)
            : this(key.ToUInt32(), atomType, condition, data) {
        }

        public uint Key { get; }

        public Type AtomType { get; }

        /// <summary>
        /// Copies the candidate's parent, type, size and data into this registration's single
        /// ConditionData before asking the condition, so that object is overwritten on every call.
        /// With no condition the answer is always true, and a condition without data is called with
        /// null.
        /// </summary>
        public bool CanInstantiate(RawAtom parent, uint type, uint size, byte[] data) {
            if (_data != null) {
                _data.ParentAtom = parent;
                _data.NewNodeType = type;
                _data.NewNodeSize = size;
                _data.NewNodeData = data;
            }

            return _condition == null || _condition.MeetsCondition(_data);
        }
    }
}
