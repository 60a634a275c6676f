namespace Zoo.Models.Interfaces
{
    /// <summary>
    /// A model whose saves are kept as versions chained by VersionId.
    /// </summary>
    public interface IVersion
    {
        int Version { get; set; }
        System.Guid VersionId { get; set; }
    }
}
