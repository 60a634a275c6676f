using System;

namespace Zoo.Models.Interfaces
{
    /// <summary>
    /// A repository of a base model whose rows are loaded, saved and deleted as their ModelType.
    /// </summary>
    public interface IDerivedRepository
    {
        ZooBase GetDerived(Guid Id, string ModelType, bool GetChildren = true);
        bool DeleteDerived(Guid Id, string ModelType);
        bool SaveDerived(ZooBase Model, SaveOptions SaveOptions = SaveOptions.Dirty);
    }
}
