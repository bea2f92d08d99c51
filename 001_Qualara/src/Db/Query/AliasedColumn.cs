/*
 * Renders a SQL fragment with an alias: fragment "count(*)" and alias "n" give "count(*) as n".
 */
namespace Qualara.Db.Query
{
    public class AliasedColumn : Entity
    {
        public AliasedColumn(SqlFragment sql, string alias) : base(sql, alias)
        {
        }

        public override string Sql => $"{sql.Sql} as {alias}";
    }
}
