/*
 * Presents several ILicensingDao implementations as one. Each interface method wraps its call in a
 * lambda and passes it, with the constant 5, to the inherited Execute. How the chained DAOs are
 * tried and which result is returned are decided entirely by the ChainedDao base. The methods add
 * no logic of their own, and the arguments captured by the lambdas reach whichever DAO Execute
 * invokes unchanged.
 */
using System;

namespace NorveRel.Licensing
{
  /// <summary>
  /// Being both the chain and an ILicensingDao lets a chain be passed anywhere a single DAO is
  /// expected, including as a member of another chain.
  /// </summary>
  public class ChainedLicensingDao : ChainedDao<ILicensingDao>, ILicensingDao
  {
    /// <summary>
    /// The params array goes to the base constructor as given, so callers can list DAOs inline, and
    /// their order is the order the base receives.
    /// </summary>
    public ChainedLicensingDao(params ILicensingDao[] daos) : base(daos)
    {
    }

    public License.Customer GetCustomerById(Qualara.Db.NumId customerId)
    {
      // The lambda captures customerId, so every DAO the base runs it against sees the same value,
      // and 5 is passed to Execute unchanged, as in every method here.
      return Execute(d => d.GetCustomerById(customerId), 5);
    }

    public License.Customer GetCustomerByUserName(string userName)
    {
      return Execute(d => d.GetCustomerByUserName(userName), 5);
    }

    public License.Customer GetCustomerByEmail(string email)
    {
      return Execute(d => d.GetCustomerByEmail(email), 5);
    }

    public License.Customer InsertNewCustomer(string contactName, string companyName, string contactEmail, string contactPhone, string countryCode, string userName, string passwordSalt, string passwordHash, License.CustomerQualifier[] customerQualifiers, string user)
    {
      return Execute(d => d.InsertNewCustomer(contactName, companyName, contactEmail, contactPhone, countryCode, userName, passwordSalt, passwordHash, customerQualifiers, user), 5);
    }

    public License.CustomerQualifierType GetCustomerQualifierTypeByCode(string customerQualifierTypeCode)
    {
      return Execute(d => d.GetCustomerQualifierTypeByCode(customerQualifierTypeCode), 5);
    }

    public License.CustomerQualifier[] GetCustomerQualifiers(Qualara.Db.NumId customerId)
    {
      return Execute(d => d.GetCustomerQualifiers(customerId), 5);
    }

    public License.License FindTrialLicenseForCustomer(string userName)
    {
      return Execute(d => d.FindTrialLicenseForCustomer(userName), 5);
    }

    /// <summary>
    /// This overload is keyed by numeric id and forwards to the matching NumId overload on each
    /// DAO, not the user-name one.
    /// </summary>
    public License.License FindTrialLicenseForCustomer(Qualara.Db.NumId customerId)
    {
      return Execute(d => d.FindTrialLicenseForCustomer(customerId), 5);
    }

    public License.License GetLicenseFromSignature(string licenseSignature)
    {
      return Execute(d => d.GetLicenseFromSignature(licenseSignature), 5);
    }

    public License.License GetLicenseFromSubscriptionReference(string subscriptionReference)
    {
      return Execute(d => d.GetLicenseFromSubscriptionReference(subscriptionReference), 5);
    }

    public License.LicenseQualifier[] GetLicenseQualifiers(Qualara.Db.NumId licenseId)
    {
      return Execute(d => d.GetLicenseQualifiers(licenseId), 5);
    }

    public License.LicenseSubscriptionPeriod InsertCustomerLicenseAndSubscriptionPeriod(
      string licenseSignature, int licenseCount, string licenseText, License.Customer customer, License.LicenseQualifier[] licenseQualifiers, string subscriptionReference, DateTime periodStartDate, DateTime periodEndDate, string user)
    {
      return Execute(d => d.InsertCustomerLicenseAndSubscriptionPeriod(licenseSignature, licenseCount, licenseText, customer, licenseQualifiers, subscriptionReference, periodStartDate, periodEndDate, user), 5);
    }

    public License.LicenseSubscriptionPeriod InsertLicenseSubscripionPeriod(Qualara.Db.NumId licenseId, DateTime periodStartDate, DateTime periodEndDate, string user)
    {
      return Execute(d => d.InsertLicenseSubscripionPeriod(licenseId, periodStartDate, periodEndDate, user), 5);
    }

    public License.LicenseSubscriptionPeriod GetMostRecentLicenseSubscriptionPeriod(string licenseSignature)
    {
      return Execute(d => d.GetMostRecentLicenseSubscriptionPeriod(licenseSignature), 5);
    }
  }
}
