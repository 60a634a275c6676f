/*
 * Turns a LINQ expression over one of the model queries into a single SELECT statement for
 * DataAccessBase.Query. The chain of Queryable calls is walked from the root ZooModelsQuery<T>
 * outwards: Where adds a condition, OrderBy/ThenBy add OrderExpressions, and First/Single (with or
 * without a predicate) set IsSingleResult. Predicate bodies are written by the ExpressionVisitor
 * overrides below. Query(string) takes no parameters, so every value is written into the text as
 * a literal, and Literal is the one place that escapes them. Anything not listed throws
 * NotSupportedException naming the operator, method or node type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace Zoo.Models.QueryProviders.Query
{
    /// <summary>
    /// The fields hold the state of one Translate call and are reset at its start, so an instance
    /// can translate several expressions one after another, but not two at once.
    /// </summary>
    internal class QueryTranslator : ExpressionVisitor
    {
        /// <summary>
        /// Columns that every table has; Zoo, Aquarium and Animal all start with these.
        /// </summary>
        private static readonly string[] BaseColumns = { "Id", "Name", "CreatedDate", "CreatedBy", "UpdatedDate", "UpdatedBy" };
        /// <summary>
        /// Zoo and Aquarium share these columns, Version and VersionId included.
        /// </summary>
        private static readonly string[] AddressColumns = { "AddressLine1", "AddressLine2", "City", "State", "Zip", "PhoneNumber", "Version", "VersionId" };

        /// <summary>
        /// The columns of each table, so members can be qualified by the table they live in.
        /// </summary>
        private static readonly Dictionary<string, string[]> Columns = new Dictionary<string, string[]>
        {
            { "Zoo", BaseColumns.Concat(new[] { "OnSiteAquariumId" }).Concat(AddressColumns).ToArray() },
            { "Aquarium", BaseColumns.Concat(AddressColumns).ToArray() },
            { "Animal", BaseColumns.Concat(new[] { "Legs", "ModelType", "Version", "VersionId" }).ToArray() },
            { "Fish", new[] { "Fins" } },
            { "Mammal", new[] { "Arms" } }
        };

        /// <summary>
        /// The SELECT and FROM text that SetTable picks; conditions and sort keys are appended
        /// after it.
        /// </summary>
        private string _select;
        /// <summary>
        /// Tables that Column searches in order when it qualifies a member; for Fish and Mammal the
        /// subtype table comes before Animal.
        /// </summary>
        private string[] _tables;
        /// <summary>
        /// One entry per Where or per predicate of First/Single, joined with AND by Translate.
        /// </summary>
        private List<string> _conditions;
        private List<OrderExpression> _orderBy;
        /// <summary>
        /// Buffer for the condition being written; it is set only inside AddCondition, so the
        /// visitor overrides that append to it work only while a predicate is being written.
        /// </summary>
        private StringBuilder _sb;

        public QueryTranslator() { }

        /// <summary>
        /// Set by First, FirstOrDefault, Single and SingleOrDefault; the SQL itself is not limited
        /// to one row, so this flag is the only sign of it.
        /// </summary>
        public bool IsSingleResult { get; private set; }

        /// <summary>
        /// Example: an Animal query with .Where(a =&gt; a.Legs &gt; 2).OrderBy(a =&gt; a.Name)
        /// gives "SELECT * FROM [Animal] WHERE [Animal].[Legs] &gt; 2 ORDER BY [Animal].[Name]
        /// ASC".
        /// </summary>
        public string Translate(Expression expression)
        {
            _select = null;
            _tables = null;
            _conditions = new List<string>();
            _orderBy = new List<OrderExpression>();
            IsSingleResult = false;

            // The walk either reaches the root constant, which sets _select, or throws, so _select
            // is never null below.
            VisitSource(expression);

            StringBuilder sql = new StringBuilder(_select);
            // Conditions whose top node is AndAlso or OrElse come back in parentheses from
            // VisitBinary, so joining them with AND keeps an OR inside its own Where.
            if (_conditions.Count > 0)
                sql.Append(" WHERE ").Append(string.Join(" AND ", _conditions));
            if (_orderBy.Count > 0)
                sql.Append(" ORDER BY ").Append(string.Join(", ", _orderBy.Select(o =>
                    Column(StripConvert(o.Expression)) + (o.Direction == OrderDirection.Descending ? " DESC" : " ASC"))));
            return sql.ToString();
        }

        /// <summary>
        /// Walks the Queryable calls down to the root first, so conditions and sort keys are
        /// collected in the order they were written (OrderBy before ThenBy).
        /// </summary>
        private void VisitSource(Expression e)
        {
            // The root is the query object itself, and its element type picks the table.
            if (e is ConstantExpression c && c.Value is IQueryable query)
            {
                SetTable(query.ElementType);
                return;
            }
            MethodCallExpression m = e as MethodCallExpression;
            // Only Queryable operators are accepted; an Enumerable call or any other method at
            // this point throws.
            if (m == null || m.Method.DeclaringType != typeof(Queryable))
                throw new NotSupportedException(string.Format("The query source '{0}' is not supported.", e.NodeType));

            // Recursing before the switch handles the innermost call first.
            VisitSource(m.Arguments[0]);
            switch (m.Method.Name)
            {
                case "Where":
                    // Where(source, predicate); the indexed overload has two lambda parameters and
                    // is rejected by GetLambda.
                    AddCondition(m, 2);
                    break;
                case "OrderBy":
                case "OrderByDescending":
                    // A later OrderBy drops the earlier sort keys, so unlike LINQ to Objects's
                    // stable sort they no longer break ties.
                    _orderBy.Clear();
                    AddOrder(m);
                    break;
                case "ThenBy":
                case "ThenByDescending":
                    AddOrder(m);
                    break;
                case "First":
                case "FirstOrDefault":
                case "Single":
                case "SingleOrDefault":
                    // The overloads with a predicate have two arguments and act as a Where; the
                    // bare ones add no condition.
                    if (m.Arguments.Count > 1)
                        AddCondition(m, 2);
                    IsSingleResult = true;
                    break;
                default:
                    throw new NotSupportedException(string.Format("The query operator '{0}' is not supported.", m.Method.Name));
            }
        }

        private void SetTable(Type elementType)
        {
            // Example: Fish gives "SELECT [Animal].*, [Fish].[Fins] FROM [Animal] INNER JOIN
            // [Fish] ON [Fish].[AnimalId] = [Animal].[Id]".
            if (elementType == typeof(Fish) || elementType == typeof(Mammal))
            {
                string table = elementType.Name;
                // Fish and Mammal each list a single column, so index 0 is that one column.
                string column = Columns[table][0];
                _select = string.Format("SELECT [Animal].*, [{0}].[{1}] FROM [Animal] INNER JOIN [{0}] ON [{0}].[AnimalId] = [Animal].[Id]", table, column);
                _tables = new[] { table, "Animal" };
            }
            else if (elementType == typeof(Zoo) || elementType == typeof(Aquarium) || elementType == typeof(Animal))
            {
                // For these three types the class name is the table name, and the query reads only
                // that table.
                _select = string.Format("SELECT * FROM [{0}]", elementType.Name);
                _tables = new[] { elementType.Name };
            }
            else
                throw new NotSupportedException(string.Format("Queries over '{0}' are not supported.", elementType.Name));
        }

        /// <summary>
        /// argumentCount is the exact argument count the operator call must have; the lambda is its
        /// last argument.
        /// </summary>
        private void AddCondition(MethodCallExpression m, int argumentCount)
        {
            LambdaExpression lambda = GetLambda(m, argumentCount);
            // A fresh buffer for each condition; the visitor overrides append to it.
            _sb = new StringBuilder();
            VisitPredicate(lambda.Body);
            _conditions.Add(_sb.ToString());
            _sb = null;
        }

        private void AddOrder(MethodCallExpression m)
        {
            LambdaExpression lambda = GetLambda(m, 2);
            // OrderByDescending and ThenByDescending are the only names ending in "Descending"
            // that reach here.
            OrderDirection direction = m.Method.Name.EndsWith("Descending") ? OrderDirection.Descending : OrderDirection.Ascending;
            _orderBy.Add(new OrderExpression(direction, lambda.Body));
        }

        private static LambdaExpression GetLambda(MethodCallExpression m, int argumentCount)
        {
            // An exact count rules out overloads with extra arguments, such as OrderBy with an
            // IComparer, which has three.
            LambdaExpression lambda = m.Arguments.Count == argumentCount ? StripQuotes(m.Arguments[argumentCount - 1]) as LambdaExpression : null;
            if (lambda == null || lambda.Parameters.Count != 1)
                throw new NotSupportedException(string.Format("This overload of '{0}' is not supported.", m.Method.Name));
            return lambda;
        }

        private static Expression StripQuotes(Expression e)
        {
            // Queryable methods receive their lambdas wrapped in Quote nodes.
            while (e.NodeType == ExpressionType.Quote)
                e = ((UnaryExpression)e).Operand;
            return e;
        }

        private static Expression StripConvert(Expression e)
        {
            // Casts that the compiler adds around nullable or enum values are removed before null
            // checks and column mapping.
            while (e.NodeType == ExpressionType.Convert || e.NodeType == ExpressionType.ConvertChecked)
                e = ((UnaryExpression)e).Operand;
            return e;
        }

        /// <summary>
        /// Writes an expression that stands as a condition. A bool constant (e.g. a captured flag)
        /// becomes a comparison, because SQL Server has no bare boolean values.
        /// </summary>
        private void VisitPredicate(Expression e)
        {
            // Example: a constant false here writes "1 = 0", so the whole condition matches no
            // row.
            if (StripConvert(e) is ConstantExpression c && c.Value is bool b)
                _sb.Append(b ? "1 = 1" : "1 = 0");
            else
                Visit(e);
        }

        public override Expression Visit(Expression node)
        {
            if (node == null)
                return null;
            // Whitelist of the node types the overrides below can write; others, such as
            // arithmetic, a bare parameter or a conditional, throw before any text is added.
            switch (node.NodeType)
            {
                case ExpressionType.AndAlso:
                case ExpressionType.OrElse:
                case ExpressionType.Equal:
                case ExpressionType.NotEqual:
                case ExpressionType.LessThan:
                case ExpressionType.LessThanOrEqual:
                case ExpressionType.GreaterThan:
                case ExpressionType.GreaterThanOrEqual:
                case ExpressionType.Not:
                case ExpressionType.Convert:
                case ExpressionType.ConvertChecked:
                case ExpressionType.Constant:
                case ExpressionType.MemberAccess:
                case ExpressionType.Call:
                    return base.Visit(node);
                default:
                    throw new NotSupportedException(string.Format("The expression node type '{0}' is not supported.", node.NodeType));
            }
        }

        protected override Expression VisitBinary(BinaryExpression b)
        {
            if (b.NodeType == ExpressionType.AndAlso || b.NodeType == ExpressionType.OrElse)
            {
                // Parentheses keep each AND or OR group intact when it is nested or joined with
                // other conditions.
                _sb.Append("(");
                // VisitPredicate, not Visit, so a constant true or false operand becomes a
                // comparison.
                VisitPredicate(b.Left);
                _sb.Append(b.NodeType == ExpressionType.AndAlso ? " AND " : " OR ");
                VisitPredicate(b.Right);
                _sb.Append(")");
                return b;
            }

            bool leftNull = IsNullConstant(b.Left), rightNull = IsNullConstant(b.Right);
            // SQL "= NULL" never matches, so a comparison with null becomes IS NULL or IS NOT
            // NULL; a.Name == null gives "[Animal].[Name] IS NULL".
            if ((leftNull || rightNull) && (b.NodeType == ExpressionType.Equal || b.NodeType == ExpressionType.NotEqual))
            {
                // null == null is constant, so it turns into a fixed comparison.
                if (leftNull && rightNull)
                    _sb.Append(b.NodeType == ExpressionType.Equal ? "1 = 1" : "1 = 0");
                else
                {
                    // Only the side that is not null is written.
                    Visit(leftNull ? b.Right : b.Left);
                    _sb.Append(b.NodeType == ExpressionType.Equal ? " IS NULL" : " IS NOT NULL");
                }
                return b;
            }

            // Either side can be a column or a constant, so 2 < a.Legs gives "2 <
            // [Animal].[Legs]".
            Visit(b.Left);
            // Visit lets only AndAlso, OrElse and these six comparisons reach VisitBinary, and the
            // first two return above, so every case is covered here.
            switch (b.NodeType)
            {
                case ExpressionType.Equal: _sb.Append(" = "); break;
                case ExpressionType.NotEqual: _sb.Append(" <> "); break;
                case ExpressionType.LessThan: _sb.Append(" < "); break;
                case ExpressionType.LessThanOrEqual: _sb.Append(" <= "); break;
                case ExpressionType.GreaterThan: _sb.Append(" > "); break;
                case ExpressionType.GreaterThanOrEqual: _sb.Append(" >= "); break;
            }
            Visit(b.Right);
            return b;
        }

        private static bool IsNullConstant(Expression e)
        {
            return StripConvert(e) is ConstantExpression c && c.Value == null;
        }

        protected override Expression VisitUnary(UnaryExpression u)
        {
            if (u.NodeType == ExpressionType.Not)
            {
                // Not on an integer is the bitwise complement, which is rejected here.
                if (u.Type != typeof(bool))
                    throw new NotSupportedException("The bitwise operator 'Not' is not supported.");
                _sb.Append("NOT (");
                VisitPredicate(u.Operand);
                _sb.Append(")");
            }
            else
                Visit(u.Operand); // Convert, e.g. around an enum or a nullable value
            return u;
        }

        protected override Expression VisitMethodCall(MethodCallExpression m)
        {
            // Only the one-string-argument instance overloads are accepted; those taking a char or
            // a StringComparison fall through and throw.
            if (m.Method.DeclaringType == typeof(string) && m.Object != null && m.Arguments.Count == 1 && m.Arguments[0].Type == typeof(string)
                && (m.Method.Name == "StartsWith" || m.Method.Name == "EndsWith" || m.Method.Name == "Contains"))
            {
                // The pattern is built in C#, so the argument must be a literal, not a column or
                // another expression.
                if (!(StripConvert(m.Arguments[0]) is ConstantExpression c))
                    throw new NotSupportedException(string.Format("'{0}' needs a constant argument.", m.Method.Name));
                string value = (string)c.Value;
                if (value == null)
                    throw new NotSupportedException(string.Format("'{0}' with a null argument is not supported.", m.Method.Name));
                // In a SQL Server LIKE pattern % and _ are wildcards and [ opens a character
                // class, so they are escaped with a backslash, and so is the backslash itself.
                bool escape = value.IndexOfAny(new[] { '%', '_', '[', '\\' }) >= 0;
                if (escape)
                    value = value.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_").Replace("[", "\\[");
                // Example: StartsWith("50%") gives the pattern "50\%%", written as N'50\%%'
                // followed by ESCAPE '\'.
                string pattern = m.Method.Name == "StartsWith" ? value + "%" : m.Method.Name == "EndsWith" ? "%" + value : "%" + value + "%";
                Visit(m.Object);
                _sb.Append(" LIKE ").Append(Literal(pattern));
                if (escape)
                    _sb.Append(" ESCAPE '\\'");
                return m;
            }
            throw new NotSupportedException(string.Format("The method '{0}.{1}' is not supported.", m.Method.DeclaringType.Name, m.Method.Name));
        }

        protected override Expression VisitMember(MemberExpression m)
        {
            // Members are always written as qualified columns; Column throws for any that are not.
            _sb.Append(Column(m));
            return m;
        }

        protected override Expression VisitConstant(ConstantExpression c)
        {
            _sb.Append(Literal(c.Value));
            return c;
        }

        /// <summary>
        /// Maps x.Member to [Table].[Member] for the table holding that column, and
        /// x.Reference.Id to [Table].[ReferenceId] (x.OnSiteAquarium.Id is [Zoo].[OnSiteAquariumId]).
        /// </summary>
        private string Column(Expression e)
        {
            // Only member access can name a column; anything else, such as a method result, throws
            // below.
            MemberExpression m = e as MemberExpression;
            if (m != null)
            {
                string name = m.Member.Name;
                // A cast around the parameter, as in ((Fish)a).Fins, is removed so that the owner
                // is still the parameter.
                Expression owner = m.Expression == null ? null : StripConvert(m.Expression);
                // x.OnSiteAquarium.Id is read from the foreign key column, giving
                // [Zoo].[OnSiteAquariumId] without a join.
                if (owner is MemberExpression reference && name == "Id" && reference.Expression is ParameterExpression)
                {
                    name = reference.Member.Name + "Id";
                    owner = reference.Expression;
                }
                if (owner is ParameterExpression)
                {
                    // The first table in _tables that lists the name wins, so on Fish queries
                    // [Fish] is checked before [Animal].
                    string table = _tables.FirstOrDefault(t => Columns[t].Contains(name));
                    if (table != null)
                        return string.Format("[{0}].[{1}]", table, name);
                }
                // Only members reached from the lambda parameter become columns; any other member
                // access, such as a captured local, lands here.
                throw new NotSupportedException(string.Format("The member '{0}' is not supported.", m.Member.Name));
            }
            throw new NotSupportedException(string.Format("The expression node type '{0}' is not supported as a column.", e.NodeType));
        }

        /// <summary>
        /// Writes a value as a SQL literal. This is the only place values enter the SQL text.
        /// </summary>
        private static string Literal(object value)
        {
            // Null reaches here only outside = and <>, which VisitBinary turns into IS NULL
            // checks.
            if (value == null)
                return "NULL";
            // Quotes are doubled inside an N'' literal, so O'Brien becomes N'O''Brien'.
            if (value is string || value is char)
                return "N'" + value.ToString().Replace("'", "''") + "'";
            if (value is bool b)
                return b ? "1" : "0";
            // The "D" format writes the 36-character form with hyphens, in quotes.
            if (value is Guid g)
                return "'" + g.ToString("D") + "'";
            if (value is DateTime d)
            {
                // The DA stores UTC, converting non-UTC values from local time the same way.
                if (d.Kind != DateTimeKind.Utc)
                    d = TimeZoneInfo.ConvertTimeToUtc(d, TimeZoneInfo.Local);
                // The invariant culture keeps the separators fixed, and digits below the
                // millisecond are dropped.
                return "'" + d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
            }
            if (value is Enum)
                value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()), CultureInfo.InvariantCulture);
            // NaN and the infinities have no SQL literal.
            if ((value is double x && !double.IsFinite(x)) || (value is float f && !float.IsFinite(f)))
                throw new NotSupportedException(string.Format("The value '{0}' is not supported.", value));
            if (value is byte || value is sbyte || value is short || value is ushort || value is int || value is uint
                || value is long || value is ulong || value is decimal || value is float || value is double)
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            // Any other type, such as TimeSpan or a byte array, has no literal form here.
            throw new NotSupportedException(string.Format("The constant of type '{0}' is not supported.", value.GetType().Name));
        }
    }
}
