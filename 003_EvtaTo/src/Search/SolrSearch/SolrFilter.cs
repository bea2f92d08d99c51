/*
 * Turns a list of qualifier filters into one compiled (name, value) → bool predicate per
 * QualifierParentType and caches it. The filters that apply to a type (those marked ANY or that
 * exact type) are checked in list order. Each one that matches sets the running result to its
 * Indexing flag, and the result starts out true, so later matching filters win. IsValidQual is the
 * entry point and maps the "no filters at all" case to false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EvtaTo.Search.SolrSearch
{
    using Expression = System.Linq.Expressions.Expression;

    public class SolrFilter
    {
        private ICollection<IQualifierFilter> _filters;
        private IDictionary<QualifierParentType, Func<string, string, bool>> funcDicts;

        public SolrFilter(ICollection<IQualifierFilter> filters) {
            _filters = filters;
            funcDicts = new Dictionary<QualifierParentType, Func<string, string, bool>>();
        }

        public Func<string, string, bool> GetIsValidFunc(QualifierParentType type) {
            // With no filters configured, the result is null, which IsValidQual turns into false
            // for every qualifier. This differs from filters that merely don't apply to this type,
            // which give an always-true predicate.
            if (_filters == null || _filters.Count == 0) return null;
            // Each predicate is compiled once per type and then served from funcDicts, so later
            // filter changes are not seen through an existing SolrFilter.
            if (!funcDicts.TryGetValue(type, out var result)) {
                result = (a, b) => true;
                var filterList = _filters.Where(f => f.Type == QualifierParentType.ANY || f.Type == type).ToList();

                if (filterList.Count > 0) {
                    //parameters
                    var name = Expression.Parameter(typeof(string), "name");
                    var value = Expression.Parameter(typeof(string), "value");
                    var resultVariable = Expression.Variable(typeof(bool), "result");
                    var test1 = Expression.Variable(typeof(int), "test1");
                    var test2 = Expression.Variable(typeof(double), "test2");
                    //build statements
                    var statements = new List<Expression>();
                    statements.Add(Expression.Assign(resultVariable, Expression.Constant(true)));
                    foreach (var f in filterList) {
                        // A filter is considered only when it would change the result. A filter
                        // whose Indexing equals the current result is a no-op, and its other tests
                        // don't affect the outcome.
                        var expr1 = Expression.NotEqual(resultVariable, Expression.Constant(f.Indexing));
                        if (!String.IsNullOrWhiteSpace(f.Name)) {
                            // The name test lowercases both sides and then compares ordinally,
                            // which gives a case-insensitive match: the name "Score" matches a
                            // filter named "score".
                            var methodInfo1 = typeof(string).GetMethod("ToLower", new Type[0]);
                            var exprMethodLower = Expression.Call(name, methodInfo1);
                            var exprMethod = Expression.Call(typeof(string), nameof(String.Equals), null,
                                exprMethodLower, Expression.Constant(f.Name.ToLower()),
                                Expression.Constant(StringComparison.Ordinal));
                            expr1 = Expression.And(expr1, exprMethod);
                        }

                        if (f.Integers) {
                            // Int32.TryParse writes into the block variable test1 through its out
                            // parameter. Only the bool it returns matters, so the filter matches
                            // only values that parse as an int.
                            var exprMethod3 = Expression.Call(typeof(Int32), nameof(Int32.TryParse), null,
                                value, test1);
                            // Expression.And on bools is a non-short-circuit AND, so every ToLower
                            // and TryParse call runs even after an earlier test is already false.
                            expr1 = Expression.And(expr1, exprMethod3);
                        }

                        if (f.Floats) {
                            var exprMethod3 = Expression.Call(typeof(Double), nameof(Double.TryParse), null,
                                value, test2);
                            expr1 = Expression.And(expr1, exprMethod3);
                        }

                        // Example: filters [ANY, Name "score", Floats, Indexing false] on
                        // ("SCORE", "1.5"). The result starts true; true != false, the name
                        // matches, "1.5" parses, so the result becomes false. With the value "abc"
                        // the parse fails and the result stays true.
                        statements.Add(Expression.IfThen(expr1,
                            Expression.Assign(resultVariable, Expression.Constant(f.Indexing))));
                    }

                    statements.Add(resultVariable);
                    // The block declares result, test1 and test2 as locals, and its last
                    // expression (resultVariable) is the lambda's return value.
                    result = Expression.Lambda<Func<String, String, bool>>(
                        Expression.Block(new[] {resultVariable, test1, test2}, statements),
                        name, value).Compile();
                }
                funcDicts[type] = result;
            }
            return result;
        }

        /// <summary>
        /// Builds or fetches the predicate for the type and then applies it to the qualifier name
        /// and value.
        /// </summary>
        public bool IsValidQual(QualifierParentType type, string qualName, string qualValue) {
            var func = GetIsValidFunc(type);
            if (func == null) {
                return false;
            }
            return func(qualName, qualValue);
        }
    }
}
