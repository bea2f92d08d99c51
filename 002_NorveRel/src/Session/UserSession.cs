using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Db;
using JetBrains.Annotations;

namespace NorveRel.Session
{
  /// <summary>
  /// Represents the user's current session: whether the user is logged in, and if so, under what license.
  /// </summary>
  public sealed class UserSession : ICloneable
  {
    private readonly IList<LicenseStatusHistory> statusHistory;

    public LicenseInfo LicenseInfo { get; private set; }

    // Discussed making this get/set so we didn't have to do a null check every time,
    // but this seems tough because it would mean recreating this object every time we change licenseSession.
    // Since this is value object (all properties). We will allow an object
    // to be passed into our constructor, but might be null so we need to check
    // in methods that use LicenseSession. We need to do this because we can't
    // simply reference LicenseSession of SessionManager, since SessionManager
    // changes states when we're still using this state.
    [NotNull]
    public LicenseSession LicenseSession { get; private set; }

    public NumId SessionId => LicenseSession.SessionId;

    public DateTime StartTime => LicenseSession.StartTime;

    /// <summary>
    /// Returns a copy, so callers cannot change the stored history.
    /// </summary>
    public IList<LicenseStatusHistory> StatusHistory => statusHistory.ToList();

    public UserSession()
    {
      LicenseSession = new LicenseSession();
      LicenseInfo = new LicenseInfo();
      statusHistory = new List<LicenseStatusHistory>();
    }

    public UserSession(LicenseInfo licenseInfo, LicenseSession licenseSession, IEnumerable<LicenseStatusHistory> statusHistory)
    {
      LicenseSession = licenseSession;
      LicenseInfo = licenseInfo;
      // Copied so later changes to the caller's list do not affect this snapshot.
      this.statusHistory = new List<LicenseStatusHistory>(statusHistory);
    }

    public LicenseStatus LicenseStatus => LicenseSession.LicenseStatus;

    public bool IsValid
    {
      get
      {
        if (LicenseStatus == LicenseStatus.Valid)
          return true;

        if (LicenseInfo == null)
          return false;

        // Permanent and demo licences stay valid through server errors, timeouts and denials; only
        // expired or invalid stops them.
        if (LicenseInfo.LicenseType == LicenseInfo.EnumLicenseType.Permanent || LicenseInfo.LicenseType == LicenseInfo.EnumLicenseType.Demo)
          if (LicenseStatus != LicenseStatus.LicenseExpired && LicenseStatus != LicenseStatus.LicenseInvalid)
            return true;

        if (LicenseInfo.LicenseType == LicenseInfo.EnumLicenseType.Concurrent)
          switch (LicenseStatus)
          {
            case LicenseStatus.Valid:
              return true;
            case LicenseStatus.Timeout:
            case LicenseStatus.Error:
              // Look for a valid state in the history
              foreach (var t in statusHistory)
              {
                if (t.LicenseStatus != LicenseStatus.Error && t.LicenseStatus != LicenseStatus.Timeout)
                {
                  return t.LicenseStatus == LicenseStatus.Valid;
                }
              }

              return false;
            default:
              return false;
          }

        return LicenseStatus == LicenseStatus.Valid;
      }
    }

    public object Clone()
    {
      var newLicenseInfo = (LicenseInfo)LicenseInfo.Clone();
      var newLicenseSession = (LicenseSession)LicenseSession.Clone();

      // History entries are immutable structs, so copying the list is enough for a deep copy.
      return new UserSession(newLicenseInfo, newLicenseSession, statusHistory);
    }
  }

  public struct LicenseStatusHistory
  {
    public readonly LicenseStatus LicenseStatus;
    public readonly DateTime StatusDateTime;

    public LicenseStatusHistory(LicenseStatus licenseStatus, DateTime statusDateTime)
    {
      LicenseStatus = licenseStatus;
      StatusDateTime = statusDateTime;
    }
  }
}
