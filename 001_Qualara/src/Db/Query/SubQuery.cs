/*
 * Renders a wrapped query as an aliased SQL table source: its SQL in parentheses, then the alias.
 */
using System;
using System.Web;

namespace Qualara.Db.Query
{
    public class SubQuery : Entity, Operand, SqlFragment
    {

        public SubQuery(Query query, String alias) : base(query, alias)
        {
           
        }

        public virtual Query Query
        {
            get { return (Query)SqlFragment; }
        }

        public override string Sql
        {
            get
            {
                // For example, inner SQL "SELECT a FROM t" with alias "s" gives "(SELECT a FROM t)
                // s".
                return string.Format("({0}) {1}", this.Query.Sql, Alias);
            }
        }
    }
}
