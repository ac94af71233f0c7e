/*
 * Base for the change notices in this namespace; it stores the ChangeType given at construction,
 * and only this class can set it.
 */
using System;
using Daldarix.Common.Base;
using Daldarix.Common.DataModel.Manage;

namespace Daldarix.Common.DataModel.Project
{
    public abstract class BaseChangeEventArgs : EventArgs
    {
        public ChangeType ChangeType { get; private set; }

        protected BaseChangeEventArgs(ChangeType changeType)
        {
            ChangeType = changeType;
        }
    }

}
