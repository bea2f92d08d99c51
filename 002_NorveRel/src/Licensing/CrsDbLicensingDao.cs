/*
 * Reads and writes licensing customers, qualifier types, licenses and subscription periods using
 * scripts from LicenseViewerScriptManager. Values are bound by the names in
 * LicenseViewerSchemaInfo, and CrsDbLicensingHelper turns rows into model objects. Each method
 * opens its own connection and disposes it before returning, so calls share no state. Lookups pass
 * true to OpenConnection, and the inserts pass false and run inside an explicit transaction. That
 * transaction commits only after the generated id checks as valid, and it rolls back on an invalid
 * id or on any exception, which is then rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorveRel.Licensing
{
  /// <summary>
  /// Licensing DAO over one QualaraDb connection per call. Lookups return the INVALID or Default value
  /// when no row matches, not null.
  /// </summary>
  public class CrsDbLicensingDao : CrsDbDao, ILicensingDao
  {
    public License.Customer GetCustomerById(Qualara.Db.NumId customerId)
    {
      Qualara.Db.Script script = LicenseViewerScriptManager.GetCustomerDataByCustomerIdScript;

      License.Customer customer = License.Customer.INVALID;
      using (Qualara.Db.IQualaraDbConnection connection = this.OpenConnection(true))
      {
        // The result set is nested inside the connection's using block, so it is closed before the
        // connection that produced it is disposed.
        using (Qualara.Db.QualaraResultSet dataReader = connection.Db.SelectB(script, LicenseViewerSchemaInfo.CUSTOMER_ID_BIND_VARIABLE_NAME, customerId))
        {
          // Read is called once, so only the first matching row becomes the customer and any
          // further rows are left unread.
          if (dataReader.Read())
          {
            customer = CrsDbLicensingHelper.GenerateCustomerFromDataReader(dataReader);
          }
        }
      }
      return customer;
    }

    /// <summary>
    /// This follows the same shape as GetCustomerById but binds the user-name variable, so an
    /// unknown user name leaves customer as INVALID.
    /// </summary>
    public License.Customer GetCustomerByUserName(string userName)
    {
      Qualara.Db.Script script = LicenseViewerScriptManager.GetCustomerDataByUserNameScript;

      License.Customer customer = License.Customer.INVALID;
      using (Qualara.Db.IQualaraDbConnection connection = this.OpenConnection(true))
      {
        using (Qualara.Db.QualaraResultSet dataReader = connection.Db.SelectB(script, LicenseViewerSchemaInfo.CUSTOMER_USER_NAME_BIND_VARIABLE_NAME, userName))
        {
          if (dataReader.Read())
          {
            customer = CrsDbLicensingHelper.GenerateCustomerFromDataReader(dataReader);
          }
        }
      }
      return customer;
    }

    /// <summary>
    /// Two scripts run on the one connection: the customer lookup by contact email and then, if a
    /// customer was found, the qualifier lookup for that customer's id.
    /// </summary>
    public License.Customer GetCustomerByEmail(string email)
    {
      Qualara.Db.Script script = LicenseViewerScriptManager.GetCustomerDataByEmailScript;
      Qualara.Db.Script script2 = LicenseViewerScriptManager.GetCustomerQualifiersByCustomerIdScript;

      License.Customer customer = License.Customer.INVALID;
      List<License.CustomerQualifier> customerQualifiers = new List<License.CustomerQualifier>();
      using (Qualara.Db.IQualaraDbConnection connection = this.OpenConnection(true))
      {
        using (Qualara.Db.QualaraResultSet dataReader = connection.Db.SelectB(script, LicenseViewerSchemaInfo.CUSTOMER_CONTACT_EMAIL_BIND_VARIABLE_NAME, email))
        {
          if (dataReader.Read())
          {
            customer = CrsDbLicensingHelper.GenerateCustomerFromDataReader(dataReader);
          }
        }
        // The second query is skipped when no row matched, because customer then still holds
        // INVALID and its id fails IsValid.
        if (customer.CustomerId.IsValid)
        {
          using (Qualara.Db.QualaraResultSet dataReader2 = connection.Db.SelectB(script2, LicenseViewerSchemaInfo.CUSTOMER_ID_BIND_VARIABLE_NAME, customer.CustomerId))
          {
            customerQualifiers.Add(CrsDbLicensingHelper.GenerateCustomerQualifierFromDataReader(dataReader2));
          }
        }
      }
      return customer;
    }

    /// <summary>
    /// Inserts the customer row and then one row per qualifier as a single unit of work. It returns
    /// a Customer built from the arguments and the generated id, or INVALID when no valid id came
    /// back.
    /// </summary>
    public License.Customer InsertNewCustomer(string contactName, string companyName, string contactEmail, string contactPhone, string countryCode, string userName, string passwordSalt, string passwordHash, License.CustomerQualifier[] customerQualifiers, string user)
    {
      Qualara.Db.Script script = LicenseViewerScriptManager.InsertCustomerScript;
      Qualara.Db.Script insertCustomerQualifierScript = LicenseViewerScriptManager.InsertCustomerQualifierScript;

      License.Customer customer = License.Customer.INVALID;
      using (Qualara.Db.IQualaraDbConnection connection = this.OpenConnection(false))
      {
        try
        {
          connection.Db.BeginTransaction();
          // The bind name right after the script stands alone and names the generated id that is
          // wrapped in NumId, and the rest are name/value pairs. The same user is recorded as both
          // creator and modifier.
          Qualara.Db.NumId customerId = new Qualara.Db.NumId(Qualara.Db.QualaraDbHelper.InsertReturningB(connection.Db, script, LicenseViewerSchemaInfo.CUSTOMER_ID_BIND_VARIABLE_NAME
            , LicenseViewerSchemaInfo.CUSTOMER_CONTACT_NAME_BIND_VARIABLE_NAME, contactName
            , LicenseViewerSchemaInfo.CUSTOMER_COMPANY_NAME_BIND_VARIABLE_NAME, companyName
            , LicenseViewerSchemaInfo.CUSTOMER_CONTACT_EMAIL_BIND_VARIABLE_NAME, contactEmail
            , LicenseViewerSchemaInfo.CUSTOMER_USER_NAME_BIND_VARIABLE_NAME, userName
            , LicenseViewerSchemaInfo.CUSTOMER_PASSWORD_SALT_BIND_VARIABLE_NAME, passwordSalt
            , LicenseViewerSchemaInfo.CUSTOMER_PASSWORD_HASH_BIND_VARIABLE_NAME, passwordHash
            , LicenseViewerSchemaInfo.CUSTOMER_COUNTRY_CODE_BIND_VARIABLE_NAME, countryCode
            , LicenseViewerSchemaInfo.CUSTOMER_CONTACT_PHONE_BIND_VARIABLE_NAME, contactPhone
            , LicenseViewerSchemaInfo.CREATED_USER_BIND_VARIABLE, user
            , LicenseViewerSchemaInfo.MODIFIED_USER_BIND_VARIABLE, user));
          // Qualifier rows are written only once a valid id exists, because each one is bound to
          // that id, and an invalid id triggers a rollback so no partial customer remains.
          if (customerId.IsValid)
          {
            // A null customerQualifiers array throws here, and the catch below then rolls back the
            // customer insert and rethrows.
            foreach (License.CustomerQualifier customerQualifier in customerQualifiers)
            {
              connection.Db.DmlB(insertCustomerQualifierScript, LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_ID_BIND_VARIABLE_NAME, customerQualifier.CustomerQualifierTypeId
                , LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_VALUE_BIND_VARIABLE_NAME, customerQualifier.CustomerQualifierValue
                , LicenseViewerSchemaInfo.CUSTOMER_ID_BIND_VARIABLE_NAME, customerId);
            }
            // Commit comes before the Customer object is built, so a valid customer returned from
            // here always reflects committed rows.
            connection.Db.Commit();
            customer = new License.Customer(customerId, companyName, contactName, contactEmail, contactEmail
              , passwordSalt, passwordHash, contactPhone, countryCode, customerQualifiers);
          }
          else
          {
            connection.Db.Rollback();
          }
        }
        catch (Exception)
        {
          // Any failure, including one in a qualifier insert, undoes every row of this
          // transaction, and throw; rethrows the original exception with its stack trace.
          connection.Db.Rollback();
          throw;
        }
      }
      return customer;
    }

    /// <summary>
    /// The lookup by code reads only the first row, and an unknown code leaves the INVALID value in
    /// place.
    /// </summary>
    public License.CustomerQualifierType GetCustomerQualifierTypeByCode(string customerQualifierTypeCode)
    {
      Qualara.Db.Script script = LicenseViewerScriptManager.GetCustomerQualifierTypeFromCodeScript;

      License.CustomerQualifierType customerQualifierType = License.CustomerQualifierType.INVALID;
      using (Qualara.Db.IQualaraDbConnection connection = this.OpenConnection(true))
      {
        using (Qualara.Db.QualaraResultSet dataReader = connection.Db.SelectB(script, LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_CODE_BIND_VARIABLE_NAME, customerQualifierTypeCode))
        {
          if (dataReader.Read())
          {
            customerQualifierType = CrsDbLicensingHelper.GenerateCustomerQualifierTypeFromDataReader(dataReader);
          }
        }
      }
      return customerQualifierType;
    }

    /// <summary>
    /// The reader is passed to the helper without a Read call here, so moving through rows is left
    /// to CrsDbLicensingHelper. Whatever object the helper returns becomes the one element of the
    /// array.
    /// </summary>
    public License.CustomerQualifier[] GetCustomerQualifiers(Qualara.Db.NumId customerId)
    {
      Qualara.Db.Script script = LicenseViewerScriptManager.GetCustomerQualifiersByCustomerIdScript;

      List<License.CustomerQualifier> customerQualifiers = new List<License.CustomerQualifier>();
      using (Qualara.Db.IQualaraDbConnection connection = this.OpenConnection(true))
      {
        using (Qualara.Db.QualaraResultSet dataReader = connection.Db.SelectB(script, LicenseViewerSchemaInfo.CUSTOMER_ID_BIND_VARIABLE_NAME, customerId))
        {
          customerQualifiers.Add(CrsDbLicensingHelper.GenerateCustomerQualifierFromDataReader(dataReader));
        }
      }
      return customerQualifiers.ToArray();
    }

    /// <summary>
    /// Looks up the trial license by user name, and a user with no trial row gets License.Default.
    /// </summary>
    public License.License FindTrialLicenseForCustomer(string userName)
    {
      Qualara.Db.Script script = LicenseViewerScriptManager.GetCustomerTrialLicenseByUsernameScript;

      License.License license = License.License.Default;
      using (Qualara.Db.IQualaraDbConnection connection = this.OpenConnection(true))
      {
        using (Qualara.Db.QualaraResultSet dataReader = connection.Db.SelectB(script, LicenseViewerSchemaInfo.CUSTOMER_USER_NAME_BIND_VARIABLE_NAME, userName))
        {
          if (dataReader.Read())
          {
            license = CrsDbLicensingHelper.GenerateLicenseFromDataReader(dataReader);
          }
        }
      }
      return license;
    }

    /// <summary>
    /// This overload is keyed by customer id and uses the id-based trial script; like the user-name
    /// version, it reads only the first row and returns Default when nothing matches.
    /// </summary>
    public License.License FindTrialLicenseForCustomer(Qualara.Db.NumId customerId)
    {
      Qualara.Db.Script script = LicenseViewerScriptManager.GetCustomerTrialLicenseByCustomerIdScript;

      License.License license = License.License.Default;
      using (Qualara.Db.IQualaraDbConnection connection = this.OpenConnection(true))
      {
        using (Qualara.Db.QualaraResultSet dataReader = connection.Db.SelectB(script, LicenseViewerSchemaInfo.CUSTOMER_USER_NAME_BIND_VARIABLE_NAME, customerId))
        {
          if (dataReader.Read())
          {
            license = CrsDbLicensingHelper.GenerateLicenseFromDataReader(dataReader);
          }
        }
      }
      return license;
    }

    /// <summary>
    /// Finds the license whose signature matches, which is the same key
    /// GetMostRecentLicenseSubscriptionPeriod takes.
    /// </summary>
    public License.License GetLicenseFromSignature(string licenseSignature)
    {
      Qualara.Db.Script script = LicenseViewerScriptManager.GetLicenseDataFromSignatureScript;

      License.License license = License.License.Default;
      using (Qualara.Db.IQualaraDbConnection connection = this.OpenConnection(true))
      {
        using (Qualara.Db.QualaraResultSet dataReader = connection.Db.SelectB(script, LicenseViewerSchemaInfo.LICENSE_SIGNATURE_BIND_VARIABLE_NAME, licenseSignature))
        {
          if (dataReader.Read())
          {
            license = CrsDbLicensingHelper.GenerateLicenseFromDataReader(dataReader);
          }
        }
      }
      return license;
    }

    /// <summary>
    /// The same single-row lookup, keyed instead by the subscription reference stored when the
    /// license was inserted.
    /// </summary>
    public License.License GetLicenseFromSubscriptionReference(string subscriptionReference)
    {
      Qualara.Db.Script script = LicenseViewerScriptManager.GetLicenseDataFromSubscriptionReferenceScript;

      License.License license = License.License.Default;
      using (Qualara.Db.IQualaraDbConnection connection = this.OpenConnection(true))
      {
        using (Qualara.Db.QualaraResultSet dataReader = connection.Db.SelectB(script, LicenseViewerSchemaInfo.LICENSE_SUBSCRIPTION_REFERENCE_BIND_VARIABLE_NAME, subscriptionReference))
        {
          if (dataReader.Read())
          {
            license = CrsDbLicensingHelper.GenerateLicenseFromDataReader(dataReader);
          }
        }
      }
      return license;
    }

    /// <summary>
    /// Follows the same single-call pattern as GetCustomerQualifiers, keyed by license id.
    /// </summary>
    public License.LicenseQualifier[] GetLicenseQualifiers(Qualara.Db.NumId licenseId)
    {
      Qualara.Db.Script script = LicenseViewerScriptManager.GetLicenseQualifiersByLicenseIdScript;

      List<License.LicenseQualifier> licenseQualifiers = new List<License.LicenseQualifier>();
      using (Qualara.Db.IQualaraDbConnection connection = this.OpenConnection(true))
      {
        using (Qualara.Db.QualaraResultSet dataReader = connection.Db.SelectB(script, LicenseViewerSchemaInfo.LICENSE_ID_BIND_VARIABLE_NAME, licenseId))
        {
          licenseQualifiers.Add(CrsDbLicensingHelper.GenerateLicenseQualifierFromDataReader(dataReader));
        }
      }
      return licenseQualifiers.ToArray();
    }

    /// <summary>
    /// Writes a license, its qualifiers and its first subscription period in one transaction, so
    /// either all three kinds of row are committed or none are. The result is INVALID whenever a
    /// rollback happened without an exception.
    /// </summary>
    public License.LicenseSubscriptionPeriod InsertCustomerLicenseAndSubscriptionPeriod(
      string licenseSignature, int licenseCount, string licenseText, License.Customer customer, License.LicenseQualifier[] licenseQualifiers, string subscriptionReference, DateTime periodStartDate, DateTime periodEndDate, string user)
    {
      Qualara.Db.Script insertLicenseScript = LicenseViewerScriptManager.InsertLicenseScript;
      Qualara.Db.Script insertLicenseQualifierScript = LicenseViewerScriptManager.InsertLicenseQualifierScript;
      Qualara.Db.Script insertLicenseSubscriptionPeriodScript = LicenseViewerScriptManager.InsertLicenseSubscriptionPeriodScript;

      License.LicenseSubscriptionPeriod licenseSubscriptionPeriod = License.LicenseSubscriptionPeriod.INVALID;
      using (Qualara.Db.IQualaraDbConnection connection = this.OpenConnection(false))
      {
        try
        {
          connection.Db.BeginTransaction();
          // The created date comes from DateTime.UtcNow at insert time rather than from the
          // caller, and the license is linked to its owner only through customer.CustomerId.
          Qualara.Db.NumId licenseId = new Qualara.Db.NumId(Qualara.Db.QualaraDbHelper.InsertReturningB(connection.Db, insertLicenseScript, LicenseViewerSchemaInfo.LICENSE_ID_BIND_VARIABLE_NAME
            , LicenseViewerSchemaInfo.LICENSE_SIGNATURE_BIND_VARIABLE_NAME, licenseSignature
            , LicenseViewerSchemaInfo.LICENSE_CREATED_DATE_BIND_VARIABLE_NAME, DateTime.UtcNow
            , LicenseViewerSchemaInfo.LICENSE_COUNT_BIND_VARIABLE_NAME, licenseCount
            , LicenseViewerSchemaInfo.LICENSE_TEXT_BIND_VARIABLE_NAME, licenseText
            , LicenseViewerSchemaInfo.CUSTOMER_ID_BIND_VARIABLE_NAME, customer.CustomerId
            , LicenseViewerSchemaInfo.CREATED_USER_BIND_VARIABLE, user
            , LicenseViewerSchemaInfo.LICENSE_SUBSCRIPTION_REFERENCE_BIND_VARIABLE_NAME, subscriptionReference));
          // An invalid license id stops the sequence before any qualifiers or period are written.
          if (licenseId.IsValid)
          {
            foreach (License.LicenseQualifier licenseQualifier in licenseQualifiers)
            {
              // License qualifiers are bound by code, whereas customer qualifiers are bound by
              // type id.
              connection.Db.DmlB(insertLicenseQualifierScript, LicenseViewerSchemaInfo.LICENSE_QUALIFIER_CODE_BIND_VARIABLE_NAME, licenseQualifier.LicenseQualifierCode
                , LicenseViewerSchemaInfo.LICENSE_QUALIFIER_VALUE_BIND_VARIABLE_NAME, licenseQualifier.LicenseQualifierValue
                , LicenseViewerSchemaInfo.LICENSE_ID_BIND_VARIABLE_NAME, licenseId);
            }
            // The period insert returns its generated id as an object, which is wrapped in NumId
            // and checked in the same way as the license id.
            object resultObject = Qualara.Db.QualaraDbHelper.InsertReturningB(connection.Db, insertLicenseSubscriptionPeriodScript, LicenseViewerSchemaInfo.LICENSE_SUBSCRIPTION_PERIOD_ID_BIND_VARIABLE_NAME
              , LicenseViewerSchemaInfo.LICENSE_ID_BIND_VARIABLE_NAME, licenseId
              , LicenseViewerSchemaInfo.LICENSE_SUBSCRIPTION_PERIOD_START_DATE_BIND_VARIABLE_NAME, periodStartDate
              , LicenseViewerSchemaInfo.LICENSE_SUBSCRIPTION_PERIOD_END_DATE_BIND_VARIABLE_NAME, periodEndDate
              , LicenseViewerSchemaInfo.CREATED_USER_BIND_VARIABLE, user);
            Qualara.Db.NumId licenseSubscriptionPeriodId = new Qualara.Db.NumId(resultObject);
            // If this last insert yields no valid id, the rollback also removes the license and
            // qualifier rows written above, so no license is committed without a period.
            if (licenseSubscriptionPeriodId.IsValid)
            {
              // The period object is built from the caller's dates and the two generated ids
              // rather than read back from the database.
              licenseSubscriptionPeriod = new License.LicenseSubscriptionPeriod(licenseSubscriptionPeriodId, licenseId, periodStartDate, periodEndDate);
              connection.Db.Commit();
            }
            else
            {
              connection.Db.Rollback();
            }
          }
          else
          {
            connection.Db.Rollback();
          }
        }
        catch (Exception)
        {
          connection.Db.Rollback();
          throw;
        }
      }
      return licenseSubscriptionPeriod;
    }

    /// <summary>
    /// Adds a period to an existing license in its own transaction. On a valid generated id it
    /// builds the period and commits; otherwise INVALID is returned.
    /// </summary>
    public License.LicenseSubscriptionPeriod InsertLicenseSubscripionPeriod(Qualara.Db.NumId licenseId, DateTime periodStartDate, DateTime periodEndDate, string user)
    {
      Qualara.Db.Script insertLicenseSubscriptionPeriodScript = LicenseViewerScriptManager.InsertLicenseSubscriptionPeriodScript;

      License.LicenseSubscriptionPeriod licenseSubscriptionPeriod = License.LicenseSubscriptionPeriod.INVALID;
      using (Qualara.Db.IQualaraDbConnection connection = this.OpenConnection(false))
      {
        try
        {
          connection.Db.BeginTransaction();

          object resultObject = Qualara.Db.QualaraDbHelper.InsertReturningB(connection.Db, insertLicenseSubscriptionPeriodScript, LicenseViewerSchemaInfo.LICENSE_SUBSCRIPTION_PERIOD_ID_BIND_VARIABLE_NAME
            , LicenseViewerSchemaInfo.LICENSE_ID_BIND_VARIABLE_NAME, licenseId
            , LicenseViewerSchemaInfo.LICENSE_SUBSCRIPTION_PERIOD_START_DATE_BIND_VARIABLE_NAME, periodStartDate
            , LicenseViewerSchemaInfo.LICENSE_SUBSCRIPTION_PERIOD_END_DATE_BIND_VARIABLE_NAME, periodEndDate
            , LicenseViewerSchemaInfo.CREATED_USER_BIND_VARIABLE, user);
          Qualara.Db.NumId licenseSubscriptionPeriodId = new Qualara.Db.NumId(resultObject);
          if (licenseSubscriptionPeriodId.IsValid)
          {
            licenseSubscriptionPeriod = new License.LicenseSubscriptionPeriod(licenseSubscriptionPeriodId, licenseId, periodStartDate, periodEndDate);
            connection.Db.Commit();
          }
        }
        catch (Exception)
        {
          // An exception rolls back the period insert and is rethrown to the caller.
          connection.Db.Rollback();
          throw;
        }
      }
      return licenseSubscriptionPeriod;
    }

    /// <summary>
    /// Only the first row is read, so which period counts as most recent depends on the row order
    /// the script returns, and no match leaves INVALID.
    /// </summary>
    public License.LicenseSubscriptionPeriod GetMostRecentLicenseSubscriptionPeriod(string licenseSignature)
    {
      License.LicenseSubscriptionPeriod licenseSubscriptionPeriod = License.LicenseSubscriptionPeriod.INVALID;
      using (Qualara.Db.IQualaraDbConnection connection = this.OpenConnection(true))
      {
        // This uses the static QualaraDbHelper.SelectB on connection.Db instead of the instance
        // SelectB used elsewhere, and it still binds by signature.
        using (Qualara.Db.QualaraResultSet dataReader = Qualara.Db.QualaraDbHelper.SelectB(connection.Db, LicenseViewerScriptManager.GetMostRecentSubscriptionPeriodForLicense
          , LicenseViewerSchemaInfo.LICENSE_SIGNATURE_BIND_VARIABLE_NAME, licenseSignature))
        {
          if (dataReader.Read())
          {
            licenseSubscriptionPeriod = CrsDbLicensingHelper.GenerateLicenseSubscriptionPeriodFromDataReader(dataReader);
          }
        }
      }
      return licenseSubscriptionPeriod;
    }
  }
}
