// Stand-in for the DevExpress data enums used by the grid, written from this program's callers.
namespace DevExpress.Data
{
    /// <summary>Sort direction of a grid column.</summary>
    public enum ColumnSortOrder
    {
        None,
        Ascending,
        Descending
    }

    /// <summary>Kind of values an unbound grid column shows; Bound means the column reads its FieldName.</summary>
    public enum UnboundColumnType
    {
        Bound,
        DateTime,
        String
    }
}
