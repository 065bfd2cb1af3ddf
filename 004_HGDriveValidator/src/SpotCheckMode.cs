/*
 * Chooses quick or wide spot check; the progress bar weights phases differently for each.
 */
namespace HG_Drive_Validator;

public enum SpotCheckMode
{
    Quick = 0,
    Wide = 1,
}
