/*
 * Keeps one thread-local Oracle database factory and a registry of data-access objects keyed by
 * type, and disposes both together. A registered object can be found by its concrete type and by
 * each IDao-derived interface it implements.
 */
namespace NorveRel.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Qualara.Db.Factory;

    class DaoContainer : IDisposable
    {
        internal ThreadLocalDbFactory Factory;
        internal IDictionary<Type, IDao> Daos;

        public DaoContainer(string connectionString, int poolSize = 5)
        {
            this.Factory = new ThreadLocalDbFactory(connectionString, poolSize, "Oracle.ManagedDataAccess.Client");
            this.Daos = new Dictionary<Type, IDao>();
        }

        public void AddDao(IDao dao)
        {
            var type = dao.GetType();
            foreach (var itf in type.GetInterfaces())
            {
                if (typeof(IDao).IsAssignableFrom(itf))
                {
                    // A later object implementing the same interface replaces the earlier entry.
                    Daos[itf] = dao;
                }
            }
            Daos[type] = dao;
        }

        public void Dispose()
        {
            if (Factory != null)
            {
                Factory.Dispose();
                Factory = null;
            }

            if (Daos != null)
            {
                // Distinct keeps an object registered under several keys from being disposed more
                // than once.
                foreach (var item in Daos.Values.OfType<IDisposable>().Distinct())
                {
                    item.Dispose();
                }
                Daos = null;
            }
        }

        ~DaoContainer()
        {
            // Setting the fields to null makes a second call do nothing.
            Dispose();
        }
    }
}
