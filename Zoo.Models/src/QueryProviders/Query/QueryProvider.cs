using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Zoo.Models.QueryProviders.Query
{
    /// <summary>
    /// Base for the entity providers. It wraps every expression passed to LINQ in a ZooModelsQuery
    /// bound to this provider, and it routes all execution to the subclass's Execute, which is also
    /// what GetQueryText exposes as SQL.
    /// </summary>
    internal abstract class QueryProvider : IQueryProvider, IQueryText
    {
        public abstract string GetQueryText(Expression expression);
        public abstract object Execute(Expression expression);

        protected QueryProvider() { }

        IQueryable<S> IQueryProvider.CreateQuery<S>(Expression expression)
        {
            return new ZooModelsQuery<S>(this, expression);
        }

        IQueryable IQueryProvider.CreateQuery(Expression expression)
        {
            // The non-generic path learns the element type from the expression and builds
            // ZooModelsQuery<T> through reflection.
            Type elementType = TypeHelper.GetElementType(expression.Type);
            try
            {
                return (IQueryable)Activator.CreateInstance(typeof(ZooModelsQuery<>).MakeGenericType(elementType), new object[] { this, expression });
            }
            catch (TargetInvocationException tie)
            {
                // Rethrowing the inner exception gives callers the constructor's own exception
                // instead of the reflection wrapper.
                throw tie.InnerException;
            }
        }

        S IQueryProvider.Execute<S>(Expression expression)
        {
            // The object Execute returns, a single entity, null or a list, is cast to the type
            // LINQ requested.
            return (S)this.Execute(expression);
        }

        object IQueryProvider.Execute(Expression expression)
        {
            return this.Execute(expression);
        }
    }
}
