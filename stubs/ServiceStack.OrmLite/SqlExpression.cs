// Stand-in for ServiceStack.OrmLite's SqlExpression<T>: turns the typed Where/Select/Skip/Take calls the module
// makes into a parameterised SELECT. Conditions may combine &&, ==, != and column.Equals(value).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;

namespace ServiceStack.OrmLite
{
    public interface ISqlExpression
    {
        string ToSelectStatement();
        void AddParams(IDbCommand cmd);
    }

    public class SqlExpression<T> : ISqlExpression
    {
        private readonly ModelDefinition _model = ModelDefinition.Get(typeof(T));
        private readonly List<KeyValuePair<FieldDefinition, object>> _params = new List<KeyValuePair<FieldDefinition, object>>();
        private string _where;
        private string _select;
        private int? _skip;
        private int? _take;

        public SqlExpression<T> Where(Expression<Func<T, bool>> predicate)
        {
            var sql = Visit(predicate.Body);
            _where = _where == null ? sql : "(" + _where + ") AND (" + sql + ")";
            return this;
        }

        /// <summary>
        /// Takes one column only and throws for anything but a member of the row; the library also
        /// accepts anonymous types and several columns.
        /// </summary>
        public SqlExpression<T> Select<TKey>(Expression<Func<T, TKey>> fields)
        {
            _select = ModelDefinition.Quote(Column(fields.Body).Name);
            return this;
        }

        public SqlExpression<T> Skip(int? skip)
        {
            _skip = skip;
            return this;
        }

        public SqlExpression<T> Take(int? take)
        {
            _take = take;
            return this;
        }

        public string ToSelectStatement()
        {
            var sql = "SELECT " + (_select ?? string.Join(", ", _model.Fields.Select(f => ModelDefinition.Quote(f.Name))))
                + " FROM " + ModelDefinition.Quote(_model.TableName) + WhereClause();
            if (_take != null || _skip != null)
                sql += " LIMIT " + (_take ?? -1) + " OFFSET " + (_skip ?? 0);
            return sql;
        }

        public string ToCountStatement()
        {
            return "SELECT COUNT(*) FROM " + ModelDefinition.Quote(_model.TableName) + WhereClause();
        }

        public void AddParams(IDbCommand cmd)
        {
            for (int i = 0; i < _params.Count; i++)
                _model.AddParam(cmd, "@p" + i, _params[i].Key, _params[i].Value);
        }

        private string WhereClause() => _where == null ? "" : " WHERE " + _where;

        private static Expression StripConvert(Expression e)
        {
            while (e.NodeType == ExpressionType.Convert || e.NodeType == ExpressionType.ConvertChecked)
                e = ((UnaryExpression)e).Operand;
            return e;
        }

        private static bool IsColumn(Expression e)
        {
            return StripConvert(e) is MemberExpression m && m.Expression is ParameterExpression;
        }

        private FieldDefinition Column(Expression e)
        {
            var name = ((MemberExpression)StripConvert(e)).Member.Name;
            return _model.Find(name) ?? throw new NotSupportedException(name + " is not a column of " + _model.TableName);
        }

        private static object Evaluate(Expression e)
        {
            return Expression.Lambda(e).Compile().DynamicInvoke();
        }

        private string Compare(Expression columnSide, string op, Expression valueSide)
        {
            var field = Column(columnSide);
            var value = Evaluate(valueSide);
            var type = Nullable.GetUnderlyingType(field.Property.PropertyType) ?? field.Property.PropertyType;
            if (value != null && type.IsEnum && !(value is Enum))
                value = Enum.ToObject(type, value);
            if (value == null && (op == "=" || op == "<>"))
                return ModelDefinition.Quote(field.Name) + (op == "=" ? " IS NULL" : " IS NOT NULL");
            _params.Add(new KeyValuePair<FieldDefinition, object>(field, value));
            return ModelDefinition.Quote(field.Name) + " " + op + " @p" + (_params.Count - 1);
        }

        private static readonly Dictionary<ExpressionType, string> Operators = new Dictionary<ExpressionType, string>
        {
            { ExpressionType.Equal, "=" }, { ExpressionType.NotEqual, "<>" }
        };

        private string Visit(Expression e)
        {
            switch (e)
            {
                case BinaryExpression b when b.NodeType == ExpressionType.AndAlso:
                    return "(" + Visit(b.Left) + " AND " + Visit(b.Right) + ")";
                case BinaryExpression b when Operators.ContainsKey(b.NodeType):
                    if (IsColumn(b.Left))
                        return Compare(b.Left, Operators[b.NodeType], b.Right);
                    if (IsColumn(b.Right))
                        return Compare(b.Right, Operators[b.NodeType], b.Left);
                    break;
                case MethodCallExpression m when m.Method.Name == "Equals" && m.Object != null && m.Arguments.Count == 1 && IsColumn(m.Object):
                    return Compare(m.Object, "=", m.Arguments[0]);
            }
            // Anything else, such as <, >, || or Contains, ends here, where the library translates
            // those into SQL.
            throw new NotSupportedException("Condition not supported: " + e);
        }
    }
}
