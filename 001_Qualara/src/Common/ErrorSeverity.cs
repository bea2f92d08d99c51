/*
 * Three severity levels: Message as the zero default, then Warning, then Error.
 */
namespace Qualara.Common
{
    public enum ErrorSeverity { Message, Warning, Error }
}
