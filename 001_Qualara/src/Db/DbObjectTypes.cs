/*
 * Kinds of database schema objects, from tables to triggers.
 */
namespace Qualara.Db
{
    public enum DbObjectTypes
    {
        Table, View, Index, Function, Procedure, Sequence, Trigger
    }

}
