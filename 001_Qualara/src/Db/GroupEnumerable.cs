using System;
using System.Collections;
using System.Collections.Generic;

namespace Qualara.Db
{
    /// <summary>
    /// Folds consecutive rows into groups, so rows of one group must be adjacent in the input; a
    /// matching row that appears later starts a new group.
    /// </summary>
    public class GroupEnumerable<TInputRow, TGroup> : IEnumerable<TGroup>
    {
        private readonly IEnumerable<TInputRow> rows;

        // creates a new group from the first row that belongs to it
        private readonly Func<TInputRow, TGroup> newGroupCreator;

        // returns true if
        // the given row belongs to the current group
        private readonly Func<TInputRow, TGroup, bool> rowComparer;

        // adds the row to the group
        // returns the aggregated group
        private readonly Func<TGroup, TInputRow, TGroup> rowAggregator;

        public GroupEnumerable(IEnumerable<TInputRow> rows,
            Func<TInputRow, TGroup> newGroupCreator,
            Func<TInputRow, TGroup, bool> rowComparer,
            Func<TGroup, TInputRow, TGroup> rowAggregator)
        {
            this.rows = rows;
            this.newGroupCreator = newGroupCreator;
            this.rowComparer = rowComparer;
            this.rowAggregator = rowAggregator;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<TGroup> GetEnumerator()
        {
            bool someRows = false;
            TGroup group = default(TGroup);
            foreach (TInputRow row in rows)
            {
                // The first row always starts a group, since there is no current group to compare
                // it with.
                if (!someRows || !rowComparer(row, group))
                {
                    if (someRows)
                        yield return group;
                    // The creator only starts the group; the aggregator below still adds the first
                    // row to it, so it sees every row once.
                    group = newGroupCreator(row);
                    someRows = true;
                }
                group = rowAggregator(group, row);
            }
            // Yields the last group, which no following row closes; an empty input yields nothing.
            if (someRows)
                yield return group;
        }
    }
}
