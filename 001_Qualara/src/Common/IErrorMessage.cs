/*
 * An error report with a severity, a short message and a longer description.
 */
namespace Qualara.Common
{
    public interface IErrorMessage
    {
        ErrorSeverity Severity { get; }
        string Message { get; }
        string Description { get; }
    }
}
