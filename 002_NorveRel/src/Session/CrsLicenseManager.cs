/*
 * Holds the server's current license and its last working license, loaded through
 * LicenseSettingDao from a license file and a stored license setting. Initialize sets them up
 * once: a file license takes priority, and when it fails validation the setting license replaces
 * it if one exists; with no file, the setting license is used. LicenseSettingDao and Clock must be
 * assigned before Initialize or ValidateCurrentLicense. Each license field has its own static lock
 * shared by every instance, and nested locks always take the current-license lock first.
 */
using System;
using Qualara.Common;

namespace NorveRel.Session
{
	/// <summary>
	/// owner of both the server license for a Crs server instance and 
	/// the "last working installed license".
	/// </summary>
	public class CrsLicenseManager
	{
		private LicenseInfo currentLicense;
		private LicenseInfo lastWorkingLicense;
		private LicenseInfo licenseFile;
		private LicenseInfo licenseSetting;
		private bool initialized;

		public virtual ILicenseSettingsDao LicenseSettingDao
		{
			get;
			set;
		}
		
		public virtual IClock Clock
		{
			get;
			set;
		}

		#region Properties

		public virtual LicenseInfo CurrentLicense
		{
			get
			{
				lock (CurrentLicenseSyncRoot)
				{
					return currentLicense;
				}
			}
		}

		public virtual LicenseInfo LastWorkingLicense
		{
			get
			{
				lock (LastWorkingLicenseSyncRoot)
				{
					return lastWorkingLicense;
				}
			}
		}

		public bool PhysicalLicenseFileExists
		{
			get
			{
				lock (FileLicenseSyncRoot)
				{
					return licenseFile != null;
				}
			}
		}

		public bool LicenseSettingExists
		{
			get
			{
				lock (SettingLicenseSyncRoot)
				{
					return licenseSetting != null;
				}
			}
		}

		#endregion Properties

		private Object sync = new Object();

		public void Initialize()
		{
			if (!initialized)
			{
				lock (sync)
				{
					if (!initialized)
					{
						// Set before loading, so an exception from LicenseSettingDao leaves the
						// manager marked initialized and later calls do not retry.
						initialized = true;
						ReadAndSetupLicenses();
					}
				}
			}

		}

		private void ReadAndSetupLicenses()
		{
			InitializeLicense();

			if (PhysicalLicenseFileExists)
			{
				try
				{
					// Lock order is current license, then file or setting; keeping this order
					// avoids deadlocks with the other nested locks below.
					lock (CurrentLicenseSyncRoot)
					{
						lock (FileLicenseSyncRoot)
						{
							currentLicense = licenseFile;
						}
					}
					lock (FileLicenseSyncRoot)
					{
						// The file license is recorded as last working before validation. If
						// validation fails and no setting exists, the failing file license stays
						// both current and last working.
						SetLastWorkingLicense(licenseFile);
					}
					// Throws when the file license is missing, corrupt or expired, which sends
					// control to the fallback below; the exception itself is discarded.
					ValidateCurrentLicense();
				}
				catch (Exception)
				{
					//something wrong with license, try to get license from the previous license setting
					if (LicenseSettingExists)
					{
						lock (CurrentLicenseSyncRoot)
						{
							lock (SettingLicenseSyncRoot)
							{
								currentLicense = licenseSetting;
							}
						}
						SetLastWorkingLicense(CurrentLicense);
					}
				}
			}
			else if (LicenseSettingExists)
			{
				lock (CurrentLicenseSyncRoot)
				{
					lock (SettingLicenseSyncRoot)
					{
						currentLicense = licenseSetting;
					}
				}
				lock (SettingLicenseSyncRoot)
				{
					SetLastWorkingLicense(licenseSetting);
				}
			}
		}

		public void ValidateCurrentLicense()
		{
			LicenseInfo license;
			lock (CurrentLicenseSyncRoot)
			{
				license = currentLicense;
			}
			// Copies the reference under the lock, then validates outside it so the lock is not
			// held during parsing and clock checks.
			ValidateLicense(license, Clock);
		}

		/// <summary>
		/// Checks in order: null throws not-found, an invalid license throws corrupt, and an
		/// expired one throws with the expiration date parsed from the license.
		/// </summary>
		public static void ValidateLicense(LicenseInfo license, IClock clock)
		{
			if (license == null)
			{
				throw new QualaraLicenseNotFoundException();
			}

			if (!license.IsValid())
			{
				throw new QualaraCorruptLicenseException();
			}

			if (LicenseInfo.IsLicenseExpired(license, clock))
			{
				throw new QualaraExpiredLicenseException(LicenseInfo.StringToDate(license[LicenseInfo.EnumLicenseInfo.License_Expiration]));
			}
		}

		/// <summary>
		/// Saves a license to the setting file.
		/// </summary>
		public void SaveLicense(string licenseText)
		{
			// Persists first, then parses; null or empty text clears the current license. The last
			// working license and the loaded setting field stay unchanged, so LicenseSettingExists
			// still reflects the startup state.
			LicenseSettingDao.SaveLicenseSetting(licenseText);

			LicenseInfo license = !String.IsNullOrEmpty(licenseText) ? LicenseInfo.ParseLicense(licenseText) : null;
			lock (CurrentLicenseSyncRoot)
			{
				currentLicense = license;
			}
		}

		public void SetLastWorkingLicense(LicenseInfo license)
		{
			lock (LastWorkingLicenseSyncRoot)
			{
				lastWorkingLicense = license;
			}
		}

		protected void SetCurrentLicense(LicenseInfo license)
		{
			lock (CurrentLicenseSyncRoot)
			{
				currentLicense = license;
			}
		}

		/// <summary>
		/// Copies license from file and setting to private fields in the current object 
		/// </summary>
		private void InitializeLicense()
		{
			// A null result leaves the field untouched, so the matching existence property stays
			// false.
			LicenseInfo license = LicenseSettingDao.LoadLicenseFile();
			if (license != null)
			{
				lock (FileLicenseSyncRoot)
				{
					licenseFile = license;
				}
			}

			license = LicenseSettingDao.LoadLicenseSetting();
			if (license != null)
			{
				lock (SettingLicenseSyncRoot)
				{
					licenseSetting = license;
				}
			}
		}

		private static readonly Object CurrentLicenseSyncRoot = new Object();
		private static readonly Object LastWorkingLicenseSyncRoot = new Object();
		private static readonly Object SettingLicenseSyncRoot = new Object();
		private static readonly Object FileLicenseSyncRoot = new Object();
	}
}
