using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Zoo.Models.Interfaces
{
    /// <summary>
    /// A repository whose model holds children, addressed by the property that holds them.
    /// </summary>
    public interface IChildrenRepository
    {
        ObservableCollection<ZooBase> GetChildren(Guid ParentId, string PropertyName, bool GetChildren = true);
        bool SaveChild(Guid ParentId, ZooBase Child, string PropertyName, int Index = -1, SaveOptions SaveOptions = SaveOptions.Dirty);
        bool SaveChildren(Guid ParentId, IEnumerable<ZooBase> Children, string PropertyName, SaveOptions SaveOptions = SaveOptions.Dirty);
        bool DeleteChild(Guid ParentId, Guid ChildId, string PropertyName);
        bool DeleteChildren(Guid ParentId, string PropertyName);
    }
}
