/*
 * Lets an object be given its database factory and report it back.
 */
namespace Qualara.Db.Factory
{
    public interface IDbFactoryAware
    {
        IQualaraDbFactory QualaraDbFactory { get; set; }
    }
}
