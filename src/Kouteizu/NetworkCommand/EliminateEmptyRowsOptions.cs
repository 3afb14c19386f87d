/*
 * Combinable bit flags in which None is zero; no option uses the value 4.
 */
using System;

namespace Kouteizu.NetworkCommand
{
    [Flags]
    public enum EliminateEmptyRowsOptions
    {
        None = 0,
        AtLeastAnyOneRow = 1,
        AtLeastAnyOneNode = 2,
        Recursively = 8,
    }
}
