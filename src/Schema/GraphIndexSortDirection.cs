/*
 * Sort order stored in one byte; a zero-initialised value means Ascending.
 */
namespace PelraNor.Schema;

public enum GraphIndexSortDirection : byte
{
    Ascending = 0,
    Descending = 1,
}
