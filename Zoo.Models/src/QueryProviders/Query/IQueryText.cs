using System.Linq.Expressions;

namespace Zoo.Models.QueryProviders.Query
{
    /// <summary>
    /// A query provider that can show the SQL it would run for an expression.
    /// </summary>
    public interface IQueryText
    {
        string GetQueryText(Expression expression);
    }
}
