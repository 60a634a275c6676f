using System;
using System.Collections.Generic;

namespace Zoo.Models.Interfaces
{
    /// <summary>
    /// A repository of versioned models.
    /// </summary>
    public interface IVersionRepository
    {
        List<ZooBase> GetAllVersions(Guid id);
    }
}
