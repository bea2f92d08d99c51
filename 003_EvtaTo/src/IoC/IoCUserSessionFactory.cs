/*
 * Returns the current user session by resolving UserSessionManager from the Funq container on each
 * call; if that resolves to null, the result is null.
 */
using NorveRel.Session;
using Funq;

namespace EvtaTo.IoC
{
    public class IoCUserSessionFactory : IUserSessionFactory
    {
        public readonly Container Container;

        public IoCUserSessionFactory(Container container)
        {
            this.Container = container;
        }

        public UserSession GetUserSession()
        {
            return Container.Resolve<UserSessionManager>()?.GetUserSession();
        }
    }
}
