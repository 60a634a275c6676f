/*
 * Contract for the store of one model type: load by Id or by a field value, test existence and
 * dirtiness, save under SaveOptions, delete by Id or by parent, and run a named stored procedure
 * with a parameter dictionary.
 */
using System;
using System.Collections.Generic;

namespace Zoo.Models.Interfaces
{
    /// <summary>
    /// Loads, checks, saves and deletes one model type.
    /// </summary>
    public interface IRepository
    {
        string LastError { get; set; }
        string ConnectionString { get; set; }
        ZooBase Get(Guid Id, bool GetChildren = true);
        List<ZooBase> Get(string FieldName, string FieldValue);
        List<ZooBase> GetAll();
        bool GetChildren(ZooBase model, bool GetChildren = true);
        bool Exists(string FieldName, string FieldValue);
        bool IsDirty(ZooBase model);
        bool Delete(Guid Id);
        bool Delete(List<Guid> Ids);
        bool DeleteChildren(Guid ParentId);
        List<ZooBase> ExecuteCustomStoredProcedure(string customStoredProcedureName, Dictionary<string, object> parameters);
        bool Save(ZooBase Model, SaveOptions SaveOptions = SaveOptions.Dirty);
    }
}
