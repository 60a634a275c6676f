/*
 * Wraps a LINQ query provider so that a query object holds only that provider and an expression
 * tree, and all real work is left to the provider. A root query's expression is a constant that
 * points at the query itself, while the provider builds later queries through the expression
 * constructor. Enumeration passes the stored expression to the provider's Execute and casts the
 * result to a sequence. QueryText asks the provider for a text form when the provider implements
 * IQueryText.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Linq;

namespace Zoo.Models.QueryProviders.Query
{
    public class ZooModelsQuery<T> : IQueryable<T>,
        IEnumerable<T>,
        IEnumerable,
        IQueryable,
        IOrderedQueryable<T>,
        IOrderedQueryable
    {
        IQueryProvider provider;
        Expression expression;

        public ZooModelsQuery(IQueryProvider provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException("Provider");
            }
            this.provider = provider;
            // The root expression refers back to this instance, which is how ToString later
            // recognises an unfiltered query.
            this.expression = Expression.Constant(this);
        }

        public ZooModelsQuery(IQueryProvider provider, Type staticType)
        {
            if (provider == null)
            {
                throw new ArgumentNullException("Provider");
            }
            this.provider = provider;
            // A non-null staticType becomes the constant's declared type instead of the runtime
            // type of this object.
            this.expression = staticType != null ? Expression.Constant(this, staticType) : Expression.Constant(this);
        }

        public ZooModelsQuery(IQueryProvider provider, Expression expression)
        {
            if (provider == null)
            {
                throw new ArgumentNullException("Provider");
            }
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }
            // The expression's type must be IQueryable of T or assignable to it; with T as string,
            // an expression typed IQueryable of object is rejected.
            if (!typeof(IQueryable<T>).IsAssignableFrom(expression.Type))
            {
                throw new ArgumentOutOfRangeException("expression");
            }
            this.provider = provider;
            this.expression = expression;
        }

        public Expression Expression => expression;
        public Type ElementType => typeof(T);
        public IQueryProvider Provider => provider;

        public IEnumerator<T> GetEnumerator()
        {
            // Execute runs again on every enumeration, and its result must be castable to
            // IEnumerable of T or the cast throws.
            return ((IEnumerable<T>)this.provider.Execute(this.expression)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable)this.provider.Execute(this.expression)).GetEnumerator();
        }

        public override string ToString()
        {

            if (expression.NodeType == ExpressionType.Constant &&
               ((ConstantExpression)expression).Value == this)
            {
                return "ZooModelsQuery(" + typeof(T) + ")";
            }
            else
            {
                return expression.ToString();
            }
        }

        public string QueryText
        {
            get
            {

                if (this.provider is IQueryText)
                {
                    return ((IQueryText)this.provider).GetQueryText(this.expression);
                }
                else
                    return "";
            }
        }
    }
}
