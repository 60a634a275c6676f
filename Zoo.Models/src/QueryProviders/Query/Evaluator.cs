/*
 * Replaces the parts of a LINQ expression tree that do not depend on the lambda's parameters with
 * constants, so a translator sees plain values instead of closures and method calls. Nominator
 * walks the tree bottom-up and collects every node whose whole subtree can be evaluated locally.
 * SubtreeEvaluator then walks top-down and compiles and runs the first collected node it reaches
 * on each path. Nominate must run first because the evaluator only consults the set it produces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Zoo.Models.QueryProviders.Query
{
    internal static class Evaluator
    {
        /// <summary>
        /// Performs evaluation and replacement of independent sub-trees
        /// </summary>
        /// <param name="expression">The root of the expression tree.</param>
        /// <param name="fnCanBeEvaluated">A function that decides whether a given expression node can be part of the local function.</param>
        /// <returns>A new tree with sub-trees evaluated and replaced.</returns>
        public static Expression PartialEval(Expression expression, Func<Expression, bool> fnCanBeEvaluated)
        {
            // The nominated set is built from this same tree, so the reference lookups in
            // SubtreeEvaluator match its nodes.
            return new SubtreeEvaluator(new Nominator(fnCanBeEvaluated).Nominate(expression)).Eval(expression);
        }

        /// <summary>
        /// Performs evaluation and replacement of independent sub-trees
        /// </summary>
        /// <param name="expression">The root of the expression tree.</param>
        /// <returns>A new tree with sub-trees evaluated and replaced.</returns>
        public static Expression PartialEval(Expression expression)
        {
            return PartialEval(expression, CanBeEvaluatedLocally);
        }

        private static bool CanBeEvaluatedLocally(Expression expression)
        {
            // For x => x.Age > limit + 1, the subtree limit + 1 contains no parameter and becomes
            // a constant such as 6. x.Age and every node above it contain x, so they stay as they
            // are. The query source itself stays too, so a call such as First() on it is left to
            // the provider instead of being run here again.
            return expression.NodeType != ExpressionType.Parameter && !(expression is ConstantExpression c && c.Value is IQueryable);
        }

        /// <summary>
        /// Evaluates & replaces sub-trees when first candidate is reached (top-down)
        /// </summary>
        class SubtreeEvaluator : ExpressionVisitor
        {
            /// <summary>
            /// HashSet uses reference equality for Expression nodes, so only the exact node
            /// instances found by Nominator match.
            /// </summary>
            HashSet<Expression> candidates;

            internal SubtreeEvaluator(HashSet<Expression> candidates)
            {
                this.candidates = candidates;
            }

            internal Expression Eval(Expression exp)
            {
                return this.Visit(exp);
            }

            public override Expression Visit(Expression exp)
            {
                if (exp == null)
                {
                    return null;
                }
                else if (exp is NewExpression newExpression && newExpression.Arguments.Count == 0)
                {
                    // A NewExpression without arguments is rebuilt as it is before the candidate
                    // check, so it is never compiled. One with arguments, such as new DateTime(2024, 1, 2),
                    // takes the candidate check like any other node.
                    return Expression.New(exp.Type); //Dictionary<String,Object>() is not supported by compiler.
                }
                else if (candidates.Contains(exp))
                {
                    // Returning here skips the node's children, so only the topmost candidate on
                    // each path is compiled.
                    return Evaluate(exp);
                }
                return base.Visit(exp);
            }

            private Expression Evaluate(Expression e)
            {
                // Constants are returned as they are, which avoids compiling a lambda for query
                // sources and literals.
                if (e.NodeType == ExpressionType.Constant)
                {
                    return e;
                }
                LambdaExpression lambda = Expression.Lambda(e);
                Delegate fn = lambda.Compile();
                // The constant is given e.Type so the tree's types stay the same. For example, a
                // null string stays typed as string rather than object.
                return Expression.Constant(fn.DynamicInvoke(null), e.Type);
            }
        }

        /// <summary>
        /// Performs bottom-up analysis to determine which nodes can possibly
        /// be part of an evaluated sub-tree.
        /// </summary>
        class Nominator : ExpressionVisitor
        {
            Func<Expression, bool> fnCanBeEvaluated;
            HashSet<Expression> candidates;
            bool cannotBeEvaluated;

            internal Nominator(Func<Expression, bool> fnCanBeEvaluated)
            {
                this.fnCanBeEvaluated = fnCanBeEvaluated;
            }

            internal HashSet<Expression> Nominate(Expression expression)
            {
                this.candidates = new HashSet<Expression>();
                this.Visit(expression);
                return this.candidates;
            }

            /// <summary>
            /// The flag is saved, cleared and then combined after the children are visited. This
            /// way a node learns whether any of its own children failed, and its parent still
            /// learns whether any earlier sibling failed.
            /// </summary>
            public override Expression Visit(Expression expression)
            {
                if (expression != null)
                {
                    bool saveCannotBeEvaluated = this.cannotBeEvaluated;
                    this.cannotBeEvaluated = false;
                    base.Visit(expression);
                    if (!this.cannotBeEvaluated)
                    {
                        // A node is a candidate only if all its children passed and the predicate
                        // accepts it, so one parameter anywhere below blocks the whole path up to
                        // the root.
                        if (this.fnCanBeEvaluated(expression))
                        {
                            this.candidates.Add(expression);
                        }
                        else
                        {
                            this.cannotBeEvaluated = true;
                        }
                    }
                    this.cannotBeEvaluated |= saveCannotBeEvaluated;
                }
                return expression;
            }
        }
    }
}
