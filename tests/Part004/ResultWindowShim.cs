// Test helper: the window half of ResultWindow that its HTML report reads (the summary), without WPF.
namespace HG_Drive_Validator;

public partial class ResultWindow
{
    private readonly ValidationSummary _summary;

    public ResultWindow(ValidationSummary summary) => _summary = summary;

    public string Html => BuildHtmlReport();
}
