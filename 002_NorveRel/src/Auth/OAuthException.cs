/*
 * Exception for OAuth failures, carrying a message and optionally the exception that caused it.
 */
using System.Web;

namespace NorveRel.Auth
{
  public class OAuthException : Qualara.Exceptions.QualaraException
  {
    public OAuthException(string message)
      : base(message)
    {
    }

    public OAuthException(string message, System.Exception innerException)
      : base(message, innerException)
    {
    }
  }
}
