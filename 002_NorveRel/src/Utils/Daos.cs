/*
 * Holds one process-wide DaoContainer in a static volatile field. Init builds it from a connection
 * string and fills it with every concrete CrsDbDao subclass found by reflection. Get<T> looks daos
 * up by type and throws until Init has run. Dispose tears the container down so a later Init can
 * build a fresh one, and the Form overload ties that teardown to the main form closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.Exceptions;
using Qualara.IO;
using JetBrains.Annotations;


namespace NorveRel.Utils
{
    public static class Daos
    {
        private static readonly object SyncRoot = new object();
        private static volatile DaoContainer instance = null;

        /// <summary>
        /// Returns the existing container if one is already set. Otherwise it scans this assembly,
        /// the NumId assembly and, if callingType is given, that type's assembly for concrete
        /// CrsDbDao subclasses.
        /// </summary>
        public static IDisposable Init([NotNull] string connectionString, Type callingType = null)
        {
            if (instance == null)
            {
                lock (SyncRoot)
                {
                    var container = new DaoContainer(connectionString);
                    // Without a calling type, only the two default assemblies in CreateDaos are
                    // scanned.
                    Assembly[] assemblies = callingType == null ? new Assembly[] {} : new Assembly[] { callingType.Assembly };
                    foreach (var dao in CreateDaos<CrsDbDao>(new ConsoleErrorLogger(), assemblies))
                    {
                        // Each dao receives the container's Factory before it is added, so every
                        // dao in the container uses that one factory.
                        dao.QualaraDbFactory = container.Factory;
                        container.AddDao(dao);
                    }

                    // The volatile field is set only after all daos are added, so Get never
                    // reaches a partly filled container through it.
                    instance = container;
                }
            }
            return instance;
        }

        public static void Dispose()
        {
            if (instance != null)
            {
                lock (SyncRoot)
                {
                    // Checked again under the lock so that, of two concurrent callers, only one
                    // disposes. Clearing the field lets a later Init build a new container.
                    if (instance != null)
                    {
                        instance.Dispose();
                        instance = null;
                    }
                }
            }
        }

        public static IDisposable Init([NotNull] string connectionString, [NotNull] Form mainForm)
        {
            var container = Init(connectionString, mainForm.GetType());
            // Closing the form disposes whatever container the static field holds at that moment.
            mainForm.Disposed += (s, e) =>
            {
                Dispose();
                container = null;
            };
            return container;
        }

        public static T Get<T>() where T : class, IDao
        {
            if (instance == null) throw new QualaraException("You must Call Init() before calling Get()");
            // The lookup key is exactly typeof(T). Null comes back when nothing is stored under
            // that key or the stored dao is not a T.
            if (instance.Daos.TryGetValue(typeof(T), out var dao))
            {
                return dao as T;
            }
            return null;
        }

        public static IEnumerable<TBase> CreateDaos<TBase>(IErrorLogger logger = null, params Assembly[] assemblies) where TBase : class, IDao
        {
            // A set, so an assembly passed in that is already a default is scanned once.
            var localAssemblies = new HashSet<Assembly>
            {
                typeof(Daos).Assembly,
                typeof(NumId).Assembly
            };
            if (assemblies != null) localAssemblies.AddRange(assemblies);

            logger = logger ?? new ConsoleErrorLogger();

            // This method is an iterator: no scanning or instantiation happens until the result is
            // enumerated, and all of it runs again on each enumeration.
            var daoTypes = ReflectionUtils.GetAllSubclasses(typeof(TBase), true, logger, localAssemblies.ToArray()).Where(t => !t.IsAbstract);
            foreach (var t in daoTypes)
            {
                TBase dao = null;
                try
                {
                    // Needs a public parameterless constructor. A type that fails to construct is
                    // logged and skipped; one that is not a TBase yields null and is skipped
                    // without a log entry.
                    dao = Activator.CreateInstance(t) as TBase;
                }
                catch (Exception e)
                {
                    logger.LogError("Error creating instance of type " + t.FullName, e);
                }
                if (dao != null) yield return dao;
            }
        }
    }

}
