using System;
using System.Linq.Expressions;

namespace Zoo.Models.QueryProviders.Query
{
    internal class QueryTranslator : ExpressionVisitor
    {
        public bool IsSingleResult { get; private set; }
        public string Translate(Expression expression) { throw new NotSupportedException(); }
    }
}
