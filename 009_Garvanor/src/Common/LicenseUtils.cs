using System;
using System.Windows.Forms;
using NorveRel.Session;
using Garvanor.Forms;
using Garvanor.IoC;

namespace Garvanor.Common
{
	public static class LicenseUtils
	{
		/// <summary>
		/// Checks if the software has a license: if not, it allows the user to enter a license
		/// and it checks if the license is valid.
		/// </summary>
		/// <param name="userSessionManager">If null, it is got from the Hades.</param>
		/// <returns>True if a license is got, false otherwise.</returns>
		public static bool CheckLicenseSession(UserSessionManager userSessionManager = null, bool noUI = false)
		{
			if (userSessionManager == null)
				userSessionManager = Hades.Get<UserSessionManager>();
			var session = userSessionManager.GetUserSession();
			
			if (session == null)
				return true;

			if (!session.IsValid)
			{
				if (noUI)
					return false;
				using (var form = new LicenseForm())
				{
					form.SetState(userSessionManager.CreateLicenseFormState());
					return form.ShowDialog() == DialogResult.OK;
				}
			}
			userSessionManager.AcquireSession();
			return true;
		}


		/// <summary>
		/// The Licensee value comes first, then " - " and the organization when both exist; returns
		/// null when both are empty.
		/// </summary>
		public static string GenerateLicenseDisplayName(LicenseInfo license)
		{
			if (license == null) return "<no license>";
			string licensee;
			string organization = license[LicenseInfo.EnumLicenseInfo.General_Contact];
			string licenseeOrganization = license[LicenseInfo.EnumLicenseInfo.General_CompanyName];
			if (!string.IsNullOrEmpty(organization))
			{
				licensee = organization;
				if (!string.IsNullOrEmpty(licenseeOrganization))
					licensee += " - " + licenseeOrganization;
			}
			else
			{
				licensee = licenseeOrganization;
			}
			return licensee;
		}

		/// <summary>
		/// Splits on single spaces and keeps only the first two parts; "A B C" gives A and B. A
		/// null fullName throws.
		/// </summary>
		public static void ParseName(string fullName, out string firstName, out string lastName)
		{
			firstName = string.Empty;
			lastName = string.Empty;
			string[] names = fullName.Split(' ');
			if (names.Length == 1)
			{
				firstName = names[0];
			}
			else if (names.Length > 1)
			{
				firstName = names[0];
				lastName = names[1];
			}
		}
	}
}
