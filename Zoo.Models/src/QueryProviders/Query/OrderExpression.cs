/*
 * Pairs an ordering direction with the expression whose value the results are ordered by. The
 * setters assign only when the new value differs from the current one.
 */
using System.Linq.Expressions;

namespace Zoo.Models.QueryProviders.Query
{
    internal class OrderExpression
    {
        private OrderDirection _direction;
        private Expression _expression;

        public OrderExpression() { }
        
        public OrderExpression(OrderDirection Direction, Expression OrderExp)
        {
            this.Direction = Direction;
            this.Expression = OrderExp;
        }
        
        public Expression Expression
        {
            get { return _expression; }
            set
            {
                if (_expression != value)
                {
                    _expression = value;
                }
            }
        }

        public OrderDirection Direction
        {
            get { return _direction; }
            set
            {
                if (_direction != value)
                {
                    _direction = value;
                }
            }
        }
    }
}
