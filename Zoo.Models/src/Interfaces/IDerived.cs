namespace Zoo.Models.Interfaces
{
    /// <summary>
    /// A model whose ModelType names the derived type it was saved as.
    /// </summary>
    public interface IDerived
    {
        string ModelType { get; set; }
    }
}
