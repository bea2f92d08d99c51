/*
 * Provides a process-wide client id, built lazily under a lock on first read. The binary form of
 * the current local time is stored, and its low 32 bits seed the Random passed to SCp.RandomString
 * with length 16. Every later read returns the cached string.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using Qualara;
using Qualara.Exceptions;
using log4net;
using log4net.Repository.Hierarchy;
using JetBrains.Annotations;
using SCp = Qualara.Session.ApiSignature;

namespace NorveRel.Session
{
	public class LicenseInfoRoot
	{
		#region LicenseInfo Item keys and value sets

		private static long _clientId = 0;
		private static readonly object Lockobject = new object();

		private static string _sclientId;

		public static string ClientId
		{
			get
			{
				lock (Lockobject)
				{
					if (_clientId != 0) return _sclientId;
					_clientId = DateTime.Now.ToBinary();
					_sclientId = SCp.RandomString(new Random((int)(_clientId & 0xFFFFFFFF)), 16);
					return _sclientId;
				}
			}
		}
		#endregion
	}
}
