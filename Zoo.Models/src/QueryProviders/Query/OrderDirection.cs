/*
 * Direction of one sort key, which QueryTranslator writes as ASC or DESC.
 */
namespace Zoo.Models.QueryProviders.Query
{
    internal enum OrderDirection
    {
        Ascending,
        Descending
    }
}
