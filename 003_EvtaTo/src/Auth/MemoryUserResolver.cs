/*
 * Keeps API users in an in-memory dictionary keyed by user name, and two subclasses seed one user
 * each when they are constructed. Writers take SyncRoot, copy the current dictionary, change the
 * copy and then swap the reference. Readers that run without the lock therefore see either the old
 * or the new dictionary, never one being changed. Adding a name that already exists replaces the
 * stored user.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;


namespace EvtaTo.Auth
{
	public class MemoryUserResolver : IUserResolver
	{
		private readonly object SyncRoot = new object();

		private IDictionary<string, IApiUser> users;

		public MemoryUserResolver()
		{
			users = new Dictionary<string, IApiUser>();
		}

		/// <summary>
		/// Reads Count without the lock, which works because writes replace the dictionary rather
		/// than change it.
		/// </summary>
		public bool HaveAnyUsers()
		{
			return users.Count > 0;
		}

		public bool Add(IApiUser user)
		{
			lock (SyncRoot)
			{
				var newUsers = new Dictionary<string, IApiUser>(users);
				newUsers[user.Name] = user;
				users = newUsers;
				return true;
			}
		}

		public IApiUser GetApiUser(string username)
		{
			IApiUser user;
			if (users.TryGetValue(username, out user))
			{
				return user;
			}

			return null;
		}

		public IApiUser GetOrCreateApiUser(string username, string secret)
		{
			IApiUser user = null;
			if (users.TryGetValue(username, out user))
			{
				return user;
			}

			// The second lookup inside the lock catches a user that another thread added after the
			// first check, so two concurrent calls for one new name return the same user.
			lock (SyncRoot)
			{
				// double locking
				if (users.TryGetValue(username, out user))
				{
					return user;
				}

				user = new ApiUser {
					IsEnabled = true,
					Name = username,
					Secret = secret
				};

				var newUsers = new Dictionary<string, IApiUser>(users);
				newUsers[user.Name] = user;
				users = newUsers;
				return user;
			}
		}

		public IApiUser GetApiUser(string username, string secret)
		{
			IApiUser user = null;
			if (users.TryGetValue(username, out user))
			{
				return user;
			}

			return null;
		}
	}

	public class DummyUserResolver : MemoryUserResolver
	{
		public const string USERNAME = "user";
		/// <summary>
		/// Holds the Base64 text of the SHA-256 digest of the literal's UTF-8 bytes, computed once
		/// when the class is initialized.
		/// </summary>
		public static readonly string PASSWORD = HashPassword("password");

		private static string HashPassword(string password)
		{
			var sha256 = new SHA256Managed();
			var hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(password));
			var hashString = Convert.ToBase64String(hash);
			return hashString;
		}

		public DummyUserResolver()
		{
			Add(new ApiUser
			{
				IsEnabled = true,
				Name = USERNAME,
				Secret = PASSWORD
			});
		}
	}

	public class LicenseUserResolver : MemoryUserResolver
	{
		public const string USERNAME = "G3DH4VHYIH9FE3J0";

		public LicenseUserResolver(NorveRel.Session.LicenseInfo licenseInfo)
		{
			// Without license info no user is added and HaveAnyUsers stays false; otherwise the
			// stored secret is whatever GetHashString returns.
			if (licenseInfo != null)
			{
				Add(new ApiUser
				{
					IsEnabled = true,
					Name = USERNAME,
					Secret = licenseInfo.GetHashString()
				});
			}
		}
	}
}
