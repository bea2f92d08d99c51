/*
 * Supplies a UserSession.
 */
namespace NorveRel.Session
{
    public interface IUserSessionFactory
    {
        UserSession GetUserSession();
    }
}
