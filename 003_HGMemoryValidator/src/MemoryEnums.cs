/*
 * Shared enums for the memory test: each cell's result state, the test depth mode and the data
 * patterns a run can use.
 */
namespace HG_Memory_Validator
{
    public enum CellState
    {
        Untested = 0,
        Pass = 1,
        Fail = 2,
        Flaky = 3,
    }

    public enum MemoryTestMode
    {
        Quick = 0,
        Wide = 1,
        Detail = 2,
    }

    public enum TestPattern
    {
        WalkingBit = 0,
        Checkerboard = 1,
        Random = 2,
        MarchC = 3,
        SlidingDiag = 4,
    }
}
