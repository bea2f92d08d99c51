/*
 * Returns the security identifier string of the process's Windows identity when it is
 * authenticated. It returns null when the identity is unauthenticated, has no User, or a
 * SecurityException is thrown, and the account name when NotImplementedException is thrown.
 */
using System;
using System.Security;
using System.Security.Principal;

namespace Qualara.Authorization
{
    public class WindowsDomainUserRepository : IUserRepository
    {
        public string GetCurrentUserId()
        {
            try
            {
                var windowsIdentity = WindowsIdentity.GetCurrent();
                return windowsIdentity.IsAuthenticated
                    ? windowsIdentity.User?.Value
                    : null;
            }
            catch (SecurityException)
            {
                return null;
            }
            catch (NotImplementedException)
            {
                // Mono gives no security identifier; the account name identifies the user.
                return WindowsIdentity.GetCurrent().Name;
            }
        }
    }
}
