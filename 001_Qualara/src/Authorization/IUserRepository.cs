/*
 * Abstraction for obtaining an identifier string for the current user.
 */
namespace Qualara.Authorization
{
    public interface IUserRepository
    {
        string GetCurrentUserId();
    }
}
