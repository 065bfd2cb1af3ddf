/*
 * Holds one drive-map square's index, brush and tooltip as plain properties that raise no change
 * notification, and maps each CellState to one of four shared static brushes.
 */
using System.Windows.Media;

namespace HG_Drive_Validator;

public class DriveCellViewModel
{
    public static readonly Brush BrushUntested = (Brush)new BrushConverter().ConvertFrom("#2A3A4A")!;
    public static readonly Brush BrushPass = (Brush)new BrushConverter().ConvertFrom("#5DCAA5")!;
    public static readonly Brush BrushFail = (Brush)new BrushConverter().ConvertFrom("#E05555")!;
    public static readonly Brush BrushSlow = (Brush)new BrushConverter().ConvertFrom("#EF9F27")!;

    public int CellIndex { get; set; }
    public Brush Color { get; set; } = BrushUntested;
    public string Tooltip { get; set; } = "未テスト";

    /// <summary>
    /// NoSpace and Untested both reach the default arm, so both show BrushUntested.
    /// </summary>
    public static Brush FromState(CellState state) => state switch
    {
        CellState.Pass => BrushPass,
        CellState.Fail => BrushFail,
        CellState.Slow => BrushSlow,
        _ => BrushUntested,
    };
}
