/*
 * Gives data access for customers, licenses and subscription periods. Customers are looked up by
 * id, user name or email, and licenses by signature, by subscription reference or as trial
 * licenses. It also inserts customers, licenses and periods, and it reads qualifiers.
 */
using System;

using Qualara.Db;

using NorveRel.License;

namespace NorveRel.Licensing
{
    public interface ILicensingDao : IDao
    {
        Customer GetCustomerById(NumId customerId);

        Customer GetCustomerByUserName(string userName);

        Customer GetCustomerByEmail(string email);

        /// <summary>
        /// Takes a password salt and a password hash, not a password.
        /// </summary>
        Customer InsertNewCustomer(string contactName, string companyName, string contactEmail, string contactPhone, string countryCode,
                                   string userName, string passwordSalt, string passwordHash, CustomerQualifier[] customerQualifiers, string user);

        CustomerQualifierType GetCustomerQualifierTypeByCode(string customerQualifierTypeCode);

        CustomerQualifier[] GetCustomerQualifiers(NumId customerId);

        License.License FindTrialLicenseForCustomer(string userName);

        License.License FindTrialLicenseForCustomer(NumId customerId);

        License.License GetLicenseFromSignature(string licenseSignature);

        License.License GetLicenseFromSubscriptionReference(string subscriptionReference);

        LicenseQualifier[] GetLicenseQualifiers(NumId licenseId);

        /// <summary>
        /// Inserts a license for the customer together with a subscription period and returns the
        /// period. InsertLicenseSubscripionPeriod adds a period to an existing license id.
        /// </summary>
        LicenseSubscriptionPeriod InsertCustomerLicenseAndSubscriptionPeriod(string licenseSignature, int licenseCount, string licenseText, Customer customer,
                                                                             LicenseQualifier[] licenseQualifiers, string subscriptionReference,
                                                                             DateTime periodStartDate, DateTime periodEndDate, string user);

        LicenseSubscriptionPeriod InsertLicenseSubscripionPeriod(NumId licenseId, DateTime periodStartDate, DateTime periodEndDate, string user);

        LicenseSubscriptionPeriod GetMostRecentLicenseSubscriptionPeriod(string licenseSignature);
    }
}
