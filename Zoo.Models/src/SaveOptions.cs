namespace Zoo.Models
{
    /// <summary>
    /// How a repository Save treats the model and its children: Dirty saves only what has
    /// changes, NoChildren skips the children, Managed forces the children whose existence depends
    /// on the parent, All forces the whole object and its children.
    /// </summary>
    public enum SaveOptions
    {
        Dirty = 0,
        NoChildren,
        Managed,
        All
    }
}
