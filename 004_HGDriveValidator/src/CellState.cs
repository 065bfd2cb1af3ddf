/*
 * Test outcome for one drive cell, with fixed integer values 0 to 4.
 */
namespace HG_Drive_Validator;

public enum CellState
{
    Untested = 0,
    Pass = 1,
    Fail = 2,
    Slow = 3,
    NoSpace = 4,
}
