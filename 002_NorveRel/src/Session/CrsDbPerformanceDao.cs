/*
 * Implements the performance DAO on the database DAO base, but recording a service performance
 * does nothing and the private session creation returns null.
 */
using System;
using Qualara.Db;
using Utf8Json;

namespace NorveRel.Session
{
	public class CrsDbPerformanceDao : CrsDbDao, IPerformanceDao
	{
		private static readonly Object SessionLock = new Object();

		private NumId? SessionId { get; set; }

		public void RecordServicePerformance(ServiceRequestPerformance perf)
		{}

		private NumId? CreateSession(IQualaraDbConnection conn)
		{
			return null;
		}
	}
}
