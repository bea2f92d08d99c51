namespace Qualara.Db.Query {
	/// <summary>
	/// A piece of a SQL statement that renders itself as SQL text.
	/// </summary>
	public interface SqlFragment {
		string Sql { get; }
	}

	/// <summary>
	/// A SQL fragment that can stand on either side of a comparison or in an ORDER BY: a column,
	/// a constant, a bind variable or a subquery.
	/// </summary>
	public interface Operand : SqlFragment {
	}
}
