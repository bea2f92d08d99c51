/*
 * Builds the SQL text for the license, subscription period, license qualifier, customer, customer
 * qualifier type, customer qualifier type value and customer qualifier tables, and keeps each
 * piece as a lazily cached static string. Each script property joins smaller fragment properties
 * (select lists, FROM clauses, INNER JOIN clauses), which come from the four private helpers at
 * the end. It then adds a WHERE filter or an INSERT ... RETURNING tail that uses colon-prefixed
 * bind variables. Each getter stores its text in a private static field on first read and returns
 * that field afterwards, and nothing in the class ever resets these fields. The fragments carry
 * their own spacing, so they can be concatenated without separators, and each getter builds the
 * fragments it depends on when it needs them, so no call order is required.
 */
using System;
using System.Text;

namespace NorveRel.Licensing
{
	/// <summary>
	/// This class loosely equates to the ScriptManager class which is used in the NorveRel schema.
	/// <para></para>
	/// Each of the below properties are scripts that are maintained in string format for ease of deployment update.
	/// </summary>
	internal static class LicenseViewerScriptManager
	{
		#region License Subscription Period table property variables

		/// <summary>
		/// Cache for the subscription period select list; it stays null until
		/// SelectLicenseSubscriptionPeriodColumnsString is first read and then holds the built text
		/// for the life of the process.
		/// </summary>
		private static string selectLicenseSubscriptionPeriodColumnsString;
		/// <summary>
		/// Cache for the subscription period FROM fragment, filled on first read of
		/// LicenseSubscriptionPeriodFromClause.
		/// </summary>
		private static string licenseSubscriptionPeriodFromClause;
		/// <summary>
		/// Cache for the subscription period INSERT script, filled on first read of
		/// InsertLicenseSubscriptionPeriodScript.
		/// </summary>
		private static string insertLicenseSubscriptionPeriodScript;

		#region Customer master detail view script properties and variables

		/// <summary>
		/// Caches for the license-side scripts and fragments; each is null until its matching
		/// property getter runs and is never cleared afterwards.
		/// </summary>
		private static string getMostRecentSubscriptionPeriodForLicense;
		private static string innerJoinLicenseToLicenseSubscriptionPeriodString;
		private static string licenseFromClause;
		private static string selectLicenseColumnsString;
		private static string getLicenseDataFromSignatureScript;
		private static string getLicenseDataFromSubscriptionReferenceScript;
		private static string insertLicenseScript;
		private static string getCustomerTrialLicenseByUsernameScript;
		private static string getCustomerTrialLicenseByCustomerIdScript;

		#endregion

		#endregion
		#region License Subscription Period select column properties

		/// <summary>
		/// Select list for the subscription period table. The ID column is given an empty prefix,
		/// so its result alias is the bare column name, while the start and end dates get the
		/// period table prefix. With the format in CreateSimpleColumnSelect, an empty prefix turns
		/// alias p and column ID into "p.ID AS ID".
		/// </summary>
		private static string SelectLicenseSubscriptionPeriodColumnsString
		{
			get
			{
				// The assignment inside the conditional stores the built text and also yields it,
				// so the first call both fills the cache and returns the value; later calls take
				// the right-hand branch and return the cached string unchanged.
				return selectLicenseSubscriptionPeriodColumnsString == null ?
					selectLicenseSubscriptionPeriodColumnsString = CreateSimpleSelectClause(
						new SimpleColumnSelect(LicenseViewerSchemaInfo.LICENSE_SUBSCRIPTION_PERIOD_TABLE_ALIAS, LicenseViewerSchemaInfo.LICENSE_SUBSCRIPTION_PERIOD_ID_COLUMN_NAME, string.Empty),
						new SimpleColumnSelect(LicenseViewerSchemaInfo.LICENSE_SUBSCRIPTION_PERIOD_TABLE_ALIAS, LicenseViewerSchemaInfo.LICENSE_SUBSCRIPTION_PERIOD_START_DATE_COLUMN_NAME, LicenseViewerSchemaInfo.LICENSE_SUBSCRIPTION_PERIOD_TABLE_PREFIX),
						new SimpleColumnSelect(LicenseViewerSchemaInfo.LICENSE_SUBSCRIPTION_PERIOD_TABLE_ALIAS, LicenseViewerSchemaInfo.LICENSE_SUBSCRIPTION_PERIOD_END_DATE_COLUMN_NAME, LicenseViewerSchemaInfo.LICENSE_SUBSCRIPTION_PERIOD_TABLE_PREFIX)) :
					selectLicenseSubscriptionPeriodColumnsString;
			}
		}

		#endregion

		#region License Subscription Period from clause properities

		public static string LicenseSubscriptionPeriodFromClause
		{
			get
			{
				// Produces " FROM <period table> <period alias> ", padded on both sides so it can
				// sit directly between a select list and a following JOIN or WHERE.
				return licenseSubscriptionPeriodFromClause == null ?
					licenseSubscriptionPeriodFromClause = CreateSimpleFromClause(LicenseViewerSchemaInfo.LICENSE_SUBSCRIPTION_PERIOD_TABLE_NAME, LicenseViewerSchemaInfo.LICENSE_SUBSCRIPTION_PERIOD_TABLE_ALIAS) :
					licenseSubscriptionPeriodFromClause;
			}
		}

		#endregion

		/// <summary>
		/// Gets the insert license subscription period script.
		/// </summary>
		/// <value>The insert license subscription period script.</value>
		public static string InsertLicenseSubscriptionPeriodScript
		{
			get
			{
				// The column list and the VALUES list must stay in the same order (license id,
				// start date, end date, created user), four entries each. Adding a column means
				// adding its bind variable at the same position. RETURNING writes the generated
				// period id into the output bind, and the trailing <numid,out> marker is part of
				// the returned text, attached directly after that bind name.
				return insertLicenseSubscriptionPeriodScript == null ?
					insertLicenseSubscriptionPeriodScript = "INSERT INTO " + LicenseViewerSchemaInfo.LICENSE_SUBSCRIPTION_PERIOD_TABLE_NAME + "(" +
						LicenseViewerSchemaInfo.LICENSE_ID_COLUMN_NAME + ", " +
						LicenseViewerSchemaInfo.LICENSE_SUBSCRIPTION_PERIOD_START_DATE_COLUMN_NAME + ", " +
						LicenseViewerSchemaInfo.LICENSE_SUBSCRIPTION_PERIOD_END_DATE_COLUMN_NAME + ", " +
						LicenseViewerSchemaInfo.CREATED_USER_COLUMN_NAME + ") " +
						"VALUES (" + ":" + LicenseViewerSchemaInfo.LICENSE_ID_BIND_VARIABLE_NAME + ", " +
						":" + LicenseViewerSchemaInfo.LICENSE_SUBSCRIPTION_PERIOD_START_DATE_BIND_VARIABLE_NAME + ", " +
						":" + LicenseViewerSchemaInfo.LICENSE_SUBSCRIPTION_PERIOD_END_DATE_BIND_VARIABLE_NAME + ", " +
						":" + LicenseViewerSchemaInfo.CREATED_USER_BIND_VARIABLE + ") " +
						"RETURNING " + LicenseViewerSchemaInfo.LICENSE_SUBSCRIPTION_PERIOD_ID_COLUMN_NAME + " INTO :" + LicenseViewerSchemaInfo.LICENSE_SUBSCRIPTION_PERIOD_ID_BIND_VARIABLE_NAME + "<numid,out>" :
					insertLicenseSubscriptionPeriodScript;
			}
		}

		#region Customer master detail view script properties

		/// <summary>
		/// Gets the get most recent subscription period for license script.
		/// </summary>
		/// <value>The get most recent subscription period for license script.</value>
		public static string GetMostRecentSubscriptionPeriodForLicense
		{
			get
			{
				// The query starts from the subscription period table and joins the license table
				// on the license id, then filters on the license signature bind. "SELECT" has no
				// trailing space because the select list from CreateSimpleSelectClause begins with
				// one. The ", " joins the period columns to the license columns. The ROWNUM
				// condition allows at most one row to be returned.
				return getMostRecentSubscriptionPeriodForLicense == null ?
					getMostRecentSubscriptionPeriodForLicense = "SELECT" +
						SelectLicenseSubscriptionPeriodColumnsString +
						", " +
						SelectLicenseColumnsString +
						LicenseSubscriptionPeriodFromClause +
						InnerJoinLicenseToLicenseSubscriptionPeriodString +
						"WHERE " + LicenseViewerSchemaInfo.LICENSE_TABLE_ALIAS + '.' + LicenseViewerSchemaInfo.LICENSE_SIGNATURE_COLUMN_NAME + " = :" + LicenseViewerSchemaInfo.LICENSE_SIGNATURE_BIND_VARIABLE_NAME + " " +
						"AND ROWNUM <= 1 ORDER BY " + LicenseViewerSchemaInfo.LICENSE_SUBSCRIPTION_PERIOD_TABLE_ALIAS + '.' + LicenseViewerSchemaInfo.LICENSE_SUBSCRIPTION_PERIOD_END_DATE_COLUMN_NAME + " DESC" :
					getMostRecentSubscriptionPeriodForLicense;
			}
		}

		/// <summary>
		/// Gets the inner join license to license subscription period string.
		/// </summary>
		/// <value>The inner join license to license subscription period string.</value>
		public static string InnerJoinLicenseToLicenseSubscriptionPeriodString
		{
			get
			{
				// Joins the license table (license alias) onto the subscription period alias using
				// the license id column, which must have the same name in both tables. The
				// fragment ends with a newline, so the WHERE that follows starts on its own line.
				return innerJoinLicenseToLicenseSubscriptionPeriodString == null ?
					innerJoinLicenseToLicenseSubscriptionPeriodString = CreateSimpleInnerJoin(LicenseViewerSchemaInfo.LICENSE_TABLE_NAME, LicenseViewerSchemaInfo.LICENSE_TABLE_ALIAS, LicenseViewerSchemaInfo.LICENSE_SUBSCRIPTION_PERIOD_TABLE_ALIAS, LicenseViewerSchemaInfo.LICENSE_ID_COLUMN_NAME) :
					innerJoinLicenseToLicenseSubscriptionPeriodString;
			}
		}

		#region Parameter select clause properties

		/// <summary>
		/// Gets the license from clause string.
		/// </summary>
		/// <value>The license from clause string.</value>
		static string LicenseFromClause
		{
			get
			{
				// Produces " FROM <license table> <license alias> ". It is the base table for the
				// signature, subscription reference and customer lookups, which then join the
				// customer table against the license alias.
				return licenseFromClause == null ?
					licenseFromClause = CreateSimpleFromClause(LicenseViewerSchemaInfo.LICENSE_TABLE_NAME, LicenseViewerSchemaInfo.LICENSE_TABLE_ALIAS) :
					licenseFromClause;
			}
		}

		/// <summary>
		/// Gets the select license columns string.
		/// </summary>
		/// <value>The select license columns string.</value>
		static string SelectLicenseColumnsString
		{
			get
			{
				// Five license columns, each aliased as the license prefix plus the column name.
				// This keeps the license result names apart from the customer-prefixed names when
				// both lists appear in one SELECT.
				return selectLicenseColumnsString == null ?
					selectLicenseColumnsString = CreateSimpleSelectClause(
						new SimpleColumnSelect(LicenseViewerSchemaInfo.LICENSE_TABLE_ALIAS, LicenseViewerSchemaInfo.LICENSE_ID_COLUMN_NAME, LicenseViewerSchemaInfo.LICENSE_TABLE_PREFIX),
						new SimpleColumnSelect(LicenseViewerSchemaInfo.LICENSE_TABLE_ALIAS, LicenseViewerSchemaInfo.LICENSE_SIGNATURE_COLUMN_NAME, LicenseViewerSchemaInfo.LICENSE_TABLE_PREFIX),
						new SimpleColumnSelect(LicenseViewerSchemaInfo.LICENSE_TABLE_ALIAS, LicenseViewerSchemaInfo.LICENSE_COUNT_COLUMN_NAME, LicenseViewerSchemaInfo.LICENSE_TABLE_PREFIX),
						new SimpleColumnSelect(LicenseViewerSchemaInfo.LICENSE_TABLE_ALIAS, LicenseViewerSchemaInfo.LICENSE_TEXT_COLUMN_NAME, LicenseViewerSchemaInfo.LICENSE_TABLE_PREFIX),
						new SimpleColumnSelect(LicenseViewerSchemaInfo.LICENSE_TABLE_ALIAS, LicenseViewerSchemaInfo.LICENSE_SUBSCRIPTION_REFERENCE_COLUMN_NAME, LicenseViewerSchemaInfo.LICENSE_TABLE_PREFIX)) :
					selectLicenseColumnsString;
			}
		}

		#endregion

		/// <summary>
		/// Gets the get license data from signature script.
		/// </summary>
		/// <value>The get license data from signature script.</value>
		public static string GetLicenseDataFromSignatureScript
		{
			get
			{
				// License joined to customer through the customer id column, filtered by the
				// signature bind. Returns the license columns followed by the customer columns.
				return getLicenseDataFromSignatureScript == null ?
					getLicenseDataFromSignatureScript = "SELECT" +
						SelectLicenseColumnsString +
						", " +
						SelectCustomerColumnsString +
						LicenseFromClause +
						InnerJoinCustomerToLicenseString +
						"WHERE " + LicenseViewerSchemaInfo.LICENSE_TABLE_ALIAS + '.' + LicenseViewerSchemaInfo.LICENSE_SIGNATURE_COLUMN_NAME + " = :" + LicenseViewerSchemaInfo.LICENSE_SIGNATURE_BIND_VARIABLE_NAME :
					getLicenseDataFromSignatureScript;
			}
		}

		/// <summary>
		/// Gets the get license data from subscription reference script.
		/// </summary>
		/// <value>The get license data from subscription reference script.</value>
		public static string GetLicenseDataFromSubscriptionReferenceScript
		{
			get
			{
				// Same select list and joins as the signature lookup; only the WHERE column and
				// bind differ, filtering on the license subscription reference instead.
				return getLicenseDataFromSubscriptionReferenceScript == null ?
					getLicenseDataFromSubscriptionReferenceScript = "SELECT" +
						SelectLicenseColumnsString +
						", " +
						SelectCustomerColumnsString +
						LicenseFromClause +
						InnerJoinCustomerToLicenseString +
						"WHERE " + LicenseViewerSchemaInfo.LICENSE_TABLE_ALIAS + '.' + LicenseViewerSchemaInfo.LICENSE_SUBSCRIPTION_REFERENCE_COLUMN_NAME + " = :" + LicenseViewerSchemaInfo.LICENSE_SUBSCRIPTION_REFERENCE_BIND_VARIABLE_NAME :
					getLicenseDataFromSubscriptionReferenceScript;
			}
		}

		/// <summary>
		/// Gets the insert license script.
		/// </summary>
		/// <value>The insert license script.</value>
		public static string InsertLicenseScript
		{
			get
			{
				// Seven columns and seven bind variables in matching positions, including the
				// created date, which is supplied by the caller as a bind rather than set in this
				// SQL. RETURNING puts the new license id into the output bind, which carries the
				// same <numid,out> marker as the other inserts.
				return insertLicenseScript == null ?
					insertLicenseScript = "INSERT INTO " + LicenseViewerSchemaInfo.LICENSE_TABLE_NAME + " (" +
						LicenseViewerSchemaInfo.LICENSE_SIGNATURE_COLUMN_NAME + ", " +
						LicenseViewerSchemaInfo.LICENSE_CREATED_DATE_COLUMN_NAME + ", " +
						LicenseViewerSchemaInfo.LICENSE_COUNT_COLUMN_NAME + ", " +
						LicenseViewerSchemaInfo.LICENSE_TEXT_COLUMN_NAME + ", " +
						LicenseViewerSchemaInfo.CUSTOMER_ID_COLUMN_NAME + ", " +
						LicenseViewerSchemaInfo.CREATED_USER_COLUMN_NAME + ", " +
						LicenseViewerSchemaInfo.LICENSE_SUBSCRIPTION_REFERENCE_COLUMN_NAME + ") " +

						" VALUES (" + ":" + LicenseViewerSchemaInfo.LICENSE_SIGNATURE_BIND_VARIABLE_NAME + ", " +
						":" + LicenseViewerSchemaInfo.LICENSE_CREATED_DATE_BIND_VARIABLE_NAME + ", " +
						":" + LicenseViewerSchemaInfo.LICENSE_COUNT_BIND_VARIABLE_NAME + ", " +
						":" + LicenseViewerSchemaInfo.LICENSE_TEXT_BIND_VARIABLE_NAME + ", " +
						":" + LicenseViewerSchemaInfo.CUSTOMER_ID_BIND_VARIABLE_NAME + ", " +
						":" + LicenseViewerSchemaInfo.CREATED_USER_BIND_VARIABLE + ", " +
						":" + LicenseViewerSchemaInfo.LICENSE_SUBSCRIPTION_REFERENCE_BIND_VARIABLE_NAME + ") " +

						"RETURNING " + LicenseViewerSchemaInfo.LICENSE_ID_COLUMN_NAME + " INTO :" + LicenseViewerSchemaInfo.LICENSE_ID_BIND_VARIABLE_NAME + "<numid,out>" :
					insertLicenseScript;
			}
		}

		/// <summary>
		/// Gets the customer trial license by username script.
		/// </summary>
		/// <value>The customer trial license by username script.</value>
		public static string GetCustomerTrialLicenseByUsernameScript
		{
			get
			{
				// Adds a join to the license qualifier table on top of the license-to-customer
				// join, both joined against the license alias. It filters on the customer user
				// name bind. The qualifier code 'Type' and value 'Trial' are literals in the SQL,
				// not binds, so a license is returned only when it has a qualifier row with
				// exactly that pair, and there is one result row per such qualifier row.
				return getCustomerTrialLicenseByUsernameScript == null ?
					getCustomerTrialLicenseByUsernameScript = "SELECT" +
						SelectLicenseColumnsString +
						", " +
						SelectCustomerColumnsString +
						LicenseFromClause +
						InnerJoinCustomerToLicenseString +
						InnerJoinLicenseQualifierToLicenseString +
						" WHERE " +
						LicenseViewerSchemaInfo.CUSTOMER_TABLE_ALIAS + '.' + LicenseViewerSchemaInfo.CUSTOMER_USER_NAME_COLUMN_NAME + " = :" + LicenseViewerSchemaInfo.CUSTOMER_USER_NAME_BIND_VARIABLE_NAME +
						" AND " + LicenseViewerSchemaInfo.LICENSE_QUALIFIER_TABLE_ALIAS + '.' + LicenseViewerSchemaInfo.LICENSE_QUALIFIER_CODE_COLUMN_NAME + " = 'Type'" +
						" AND " + LicenseViewerSchemaInfo.LICENSE_QUALIFIER_TABLE_ALIAS + '.' + LicenseViewerSchemaInfo.LICENSE_QUALIFIER_VALUE_COLUMN_NAME + " = 'Trial'" :
					getCustomerTrialLicenseByUsernameScript;
			}
		}

		/// <summary>
		/// Gets the customer trial license by customer identifier script.
		/// </summary>
		/// <value>The customer trial license by customer identifier script.</value>
		public static string GetCustomerTrialLicenseByCustomerIdScript
		{
			get
			{
				// Uses the same select list and joins as the signature lookup, with the WHERE on
				// the customer id bind. The customer id column in the filter is written without a
				// table alias.
				return getCustomerTrialLicenseByCustomerIdScript == null ?
					getCustomerTrialLicenseByCustomerIdScript = "SELECT" +
						SelectLicenseColumnsString +
						", " +
						SelectCustomerColumnsString +
						LicenseFromClause +
						InnerJoinCustomerToLicenseString +
						" WHERE " +
						LicenseViewerSchemaInfo.CUSTOMER_ID_COLUMN_NAME + " = :" + LicenseViewerSchemaInfo.CUSTOMER_ID_BIND_VARIABLE_NAME :
					getCustomerTrialLicenseByCustomerIdScript;
			}
		}

		#endregion

		#region License Qualifier table property variables

		/// <summary>
		/// Caches for the license qualifier fragments and scripts, each filled on first read of its
		/// property.
		/// </summary>
		private static string innerJoinlicenseQualifierToLicenseString;
		private static string selectLicenseQualifierColumnsString;
		private static string licenseQualifierFromClause;
		private static string insertLicenseQualifierScript;
		private static string getLicenseQualifiersByLicenseIdScript;

		#region Customer master detail view script properties and variables

		/// <summary>
		/// Caches for the customer fragments and scripts. The customer select list and join are
		/// also reused by the license scripts above, so the first license lookup may fill them.
		/// </summary>
		private static string innerJoinCustomerToLicenseString;
		private static string selectCustomerColumnsString;
		private static string customerFromClauseString;
		private static string insertCustomerScript;
		private static string getCustomerDataByCustomerIdScript;
		private static string getCustomerDataByUserNameScript;
		private static string getCustomerDataByEmailScript;

		#endregion

		#endregion

		#region License Qualifier table properties

		/// <summary>
		/// Gets the inner join license qualifier to license string.
		/// </summary>
		/// <value>The inner join license qualifier to license string.</value>
		public static string InnerJoinLicenseQualifierToLicenseString
		{
			get
			{
				// Joins the license qualifier table onto the license alias by the license id, so a
				// query that uses it must already have the license table under that alias in its
				// FROM clause.
				return innerJoinlicenseQualifierToLicenseString == null ?
					innerJoinlicenseQualifierToLicenseString = CreateSimpleInnerJoin(LicenseViewerSchemaInfo.LICENSE_QUALIFIER_TABLE_NAME, LicenseViewerSchemaInfo.LICENSE_QUALIFIER_TABLE_ALIAS, LicenseViewerSchemaInfo.LICENSE_TABLE_ALIAS, LicenseViewerSchemaInfo.LICENSE_ID_COLUMN_NAME) :
					innerJoinlicenseQualifierToLicenseString;
			}
		}

		/// <summary>
		/// Gets the select license qualifier columns string.
		/// </summary>
		/// <value>The select license qualifier columns string.</value>
		public static string SelectLicenseQualifierColumnsString
		{
			get
			{
				// Three qualifier columns, with the license id included and given the qualifier
				// prefix, so each qualifier row carries its owning license id under a name
				// distinct from the license table's prefixed id.
				return selectLicenseQualifierColumnsString == null ?
					selectLicenseQualifierColumnsString = CreateSimpleSelectClause(
						new SimpleColumnSelect(LicenseViewerSchemaInfo.LICENSE_QUALIFIER_TABLE_ALIAS, LicenseViewerSchemaInfo.LICENSE_QUALIFIER_CODE_COLUMN_NAME, LicenseViewerSchemaInfo.LICENSE_QUALIFIER_TABLE_PREFIX),
						new SimpleColumnSelect(LicenseViewerSchemaInfo.LICENSE_QUALIFIER_TABLE_ALIAS, LicenseViewerSchemaInfo.LICENSE_QUALIFIER_VALUE_COLUMN_NAME, LicenseViewerSchemaInfo.LICENSE_QUALIFIER_TABLE_PREFIX),
						new SimpleColumnSelect(LicenseViewerSchemaInfo.LICENSE_QUALIFIER_TABLE_ALIAS, LicenseViewerSchemaInfo.LICENSE_ID_COLUMN_NAME, LicenseViewerSchemaInfo.LICENSE_QUALIFIER_TABLE_PREFIX)) :
					selectLicenseQualifierColumnsString;
			}
		}

		/// <summary>
		/// Gets the license qualifier from clause.
		/// </summary>
		/// <value>The license qualifier from clause.</value>
		public static string LicenseQualifierFromClause
		{
			get
			{
				// Produces " FROM <license qualifier table> <qualifier alias> ", used on its own
				// by GetLicenseQualifiersByLicenseIdScript.
				return licenseQualifierFromClause == null ?
					licenseQualifierFromClause = CreateSimpleFromClause(LicenseViewerSchemaInfo.LICENSE_QUALIFIER_TABLE_NAME, LicenseViewerSchemaInfo.LICENSE_QUALIFIER_TABLE_ALIAS) :
					licenseQualifierFromClause;
			}
		}

		/// <summary>
		/// Gets the insert license qualifier script.
		/// </summary>
		/// <value>The insert license qualifier script.</value>
		public static string InsertLicenseQualifierScript
		{
			get
			{
				// Three columns bound in the same order as their bind variables. There is no
				// RETURNING clause, so the caller gets no generated key back from this insert.
				return insertLicenseQualifierScript == null ?
					insertLicenseQualifierScript = "INSERT INTO " + LicenseViewerSchemaInfo.LICENSE_QUALIFIER_TABLE_NAME + " (" +
						LicenseViewerSchemaInfo.LICENSE_QUALIFIER_CODE_COLUMN_NAME + ", " +
						LicenseViewerSchemaInfo.LICENSE_QUALIFIER_VALUE_COLUMN_NAME + ", " +
						LicenseViewerSchemaInfo.LICENSE_ID_COLUMN_NAME + ")" +
						" VALUES (" + ":" + LicenseViewerSchemaInfo.LICENSE_QUALIFIER_CODE_BIND_VARIABLE_NAME + ", " +
						":" + LicenseViewerSchemaInfo.LICENSE_QUALIFIER_VALUE_BIND_VARIABLE_NAME + ", " +
						":" + LicenseViewerSchemaInfo.LICENSE_ID_BIND_VARIABLE_NAME + ")" :
					insertLicenseQualifierScript;
			}
		}

		/// <summary>
		/// Gets the get license qualifiers by license identifier script.
		/// </summary>
		/// <value>The get license qualifiers by license identifier script.</value>
		public static string GetLicenseQualifiersByLicenseIdScript
		{
			get
			{
				// Single-table query with no join: qualifier select list, qualifier FROM, and a
				// WHERE on the qualifier alias's license id compared with the license id bind.
				return getLicenseQualifiersByLicenseIdScript == null ?
					getLicenseQualifiersByLicenseIdScript = "SELECT" +
						SelectLicenseQualifierColumnsString +
						LicenseQualifierFromClause +
						"WHERE " + LicenseViewerSchemaInfo.LICENSE_QUALIFIER_TABLE_ALIAS + "." +
						LicenseViewerSchemaInfo.LICENSE_ID_COLUMN_NAME + " = :" + LicenseViewerSchemaInfo.LICENSE_ID_BIND_VARIABLE_NAME :
					getLicenseQualifiersByLicenseIdScript;
			}
		}

		#endregion

		#region Customer master detail view script properties

		/// <summary>
		/// Gets the inner join customer to license string.
		/// </summary>
		/// <value>The inner join customer to license string.</value>
		static string InnerJoinCustomerToLicenseString
		{
			get
			{
				// Joins the customer table onto the license alias by the customer id, so the
				// license table must already be in the FROM clause under its alias, as it is in
				// every script in this class that uses this join.
				return innerJoinCustomerToLicenseString == null ?
					innerJoinCustomerToLicenseString = CreateSimpleInnerJoin(LicenseViewerSchemaInfo.CUSTOMER_TABLE_NAME, LicenseViewerSchemaInfo.CUSTOMER_TABLE_ALIAS, LicenseViewerSchemaInfo.LICENSE_TABLE_ALIAS, LicenseViewerSchemaInfo.CUSTOMER_ID_COLUMN_NAME) :
					innerJoinCustomerToLicenseString;
			}
		}

		/// <summary>
		/// Gets the select customer columns string.
		/// </summary>
		/// <value>The select customer columns string.</value>
		static string SelectCustomerColumnsString
		{
			get
			{
				// Nine customer columns, all aliased with the customer prefix, including the
				// password salt and hash columns. The same list is used both by the
				// license-with-customer scripts and by the single-table customer lookups.
				return selectCustomerColumnsString == null ?
					selectCustomerColumnsString = CreateSimpleSelectClause(
						new SimpleColumnSelect(LicenseViewerSchemaInfo.CUSTOMER_TABLE_ALIAS, LicenseViewerSchemaInfo.CUSTOMER_ID_COLUMN_NAME, LicenseViewerSchemaInfo.CUSTOMER_TABLE_PREFIX),
						new SimpleColumnSelect(LicenseViewerSchemaInfo.CUSTOMER_TABLE_ALIAS, LicenseViewerSchemaInfo.CUSTOMER_CONTACT_NAME_COLUMN_NAME, LicenseViewerSchemaInfo.CUSTOMER_TABLE_PREFIX),
						new SimpleColumnSelect(LicenseViewerSchemaInfo.CUSTOMER_TABLE_ALIAS, LicenseViewerSchemaInfo.CUSTOMER_CONTACT_EMAIL_COLUMN_NAME, LicenseViewerSchemaInfo.CUSTOMER_TABLE_PREFIX),
						new SimpleColumnSelect(LicenseViewerSchemaInfo.CUSTOMER_TABLE_ALIAS, LicenseViewerSchemaInfo.CUSTOMER_USER_NAME_COLUMN_NAME, LicenseViewerSchemaInfo.CUSTOMER_TABLE_PREFIX),
						new SimpleColumnSelect(LicenseViewerSchemaInfo.CUSTOMER_TABLE_ALIAS, LicenseViewerSchemaInfo.CUSTOMER_PASSWORD_SALT_COLUMN_NAME, LicenseViewerSchemaInfo.CUSTOMER_TABLE_PREFIX),
						new SimpleColumnSelect(LicenseViewerSchemaInfo.CUSTOMER_TABLE_ALIAS, LicenseViewerSchemaInfo.CUSTOMER_PASSWORD_HASH_COLUMN_NAME, LicenseViewerSchemaInfo.CUSTOMER_TABLE_PREFIX),
						new SimpleColumnSelect(LicenseViewerSchemaInfo.CUSTOMER_TABLE_ALIAS, LicenseViewerSchemaInfo.CUSTOMER_COMPANY_NAME_COLUMN_NAME, LicenseViewerSchemaInfo.CUSTOMER_TABLE_PREFIX),
						new SimpleColumnSelect(LicenseViewerSchemaInfo.CUSTOMER_TABLE_ALIAS, LicenseViewerSchemaInfo.CUSTOMER_COUNTRY_CODE_COLUMN_NAME, LicenseViewerSchemaInfo.CUSTOMER_TABLE_PREFIX),
						new SimpleColumnSelect(LicenseViewerSchemaInfo.CUSTOMER_TABLE_ALIAS, LicenseViewerSchemaInfo.CUSTOMER_CONTACT_PHONE_COLUMN_NAME, LicenseViewerSchemaInfo.CUSTOMER_TABLE_PREFIX)) :
					selectCustomerColumnsString;
			}
		}

		/// <summary>
		/// Gets the customer from clause string.
		/// </summary>
		/// <value>The customer from clause string.</value>
		static string CustomerFromClauseString
		{
			get
			{
				// Produces " FROM <customer table> <customer alias> "; used by the customer
				// lookups that query the customer table alone.
				return customerFromClauseString == null ?
					customerFromClauseString = CreateSimpleFromClause(LicenseViewerSchemaInfo.CUSTOMER_TABLE_NAME, LicenseViewerSchemaInfo.CUSTOMER_TABLE_ALIAS) :
					customerFromClauseString;
			}
		}

		/// <summary>
		/// Gets the insert customer script.
		/// </summary>
		/// <value>The insert customer script.</value>
		public static string InsertCustomerScript
		{
			get
			{
				// Ten columns paired position by position with ten bind variables, with both the
				// created user and the modified user bound by the caller. RETURNING writes the
				// generated customer id to the output bind, followed by the <numid,out> marker.
				return insertCustomerScript == null ?
					insertCustomerScript = "INSERT INTO " + LicenseViewerSchemaInfo.CUSTOMER_TABLE_NAME + " (" +
						LicenseViewerSchemaInfo.CUSTOMER_CONTACT_NAME_COLUMN_NAME + ", " +
						LicenseViewerSchemaInfo.CUSTOMER_COMPANY_NAME_COLUMN_NAME + ", " +
						LicenseViewerSchemaInfo.CUSTOMER_CONTACT_EMAIL_COLUMN_NAME + ", " +
						LicenseViewerSchemaInfo.CUSTOMER_USER_NAME_COLUMN_NAME + ", " +
						LicenseViewerSchemaInfo.CUSTOMER_PASSWORD_SALT_COLUMN_NAME + ", " +
						LicenseViewerSchemaInfo.CUSTOMER_PASSWORD_HASH_COLUMN_NAME + ", " +
						LicenseViewerSchemaInfo.CUSTOMER_COUNTRY_CODE_COLUMN_NAME + ", " +
						LicenseViewerSchemaInfo.CUSTOMER_CONTACT_PHONE_COLUMN_NAME + ", " +
						LicenseViewerSchemaInfo.CREATED_USER_COLUMN_NAME + ", " +
						LicenseViewerSchemaInfo.MODIFIED_USER_COLUMN_NAME + ")" +

						" VALUES (" + ":" + LicenseViewerSchemaInfo.CUSTOMER_CONTACT_NAME_BIND_VARIABLE_NAME + ", " +
						":" + LicenseViewerSchemaInfo.CUSTOMER_COMPANY_NAME_BIND_VARIABLE_NAME + ", " +
						":" + LicenseViewerSchemaInfo.CUSTOMER_CONTACT_EMAIL_BIND_VARIABLE_NAME + ", " +
						":" + LicenseViewerSchemaInfo.CUSTOMER_USER_NAME_BIND_VARIABLE_NAME + ", " +
						":" + LicenseViewerSchemaInfo.CUSTOMER_PASSWORD_SALT_BIND_VARIABLE_NAME + ", " +
						":" + LicenseViewerSchemaInfo.CUSTOMER_PASSWORD_HASH_BIND_VARIABLE_NAME + ", " +
						":" + LicenseViewerSchemaInfo.CUSTOMER_COUNTRY_CODE_BIND_VARIABLE_NAME + ", " +
						":" + LicenseViewerSchemaInfo.CUSTOMER_CONTACT_PHONE_BIND_VARIABLE_NAME + ", " +
						":" + LicenseViewerSchemaInfo.CREATED_USER_BIND_VARIABLE + ", " +
						":" + LicenseViewerSchemaInfo.MODIFIED_USER_BIND_VARIABLE + ")" +
						" RETURNING " + LicenseViewerSchemaInfo.CUSTOMER_ID_COLUMN_NAME + " INTO :" + LicenseViewerSchemaInfo.CUSTOMER_ID_BIND_VARIABLE_NAME + "<numid,out>" :
					insertCustomerScript;
			}
		}

		/// <summary>
		/// Gets the get customer data by customer identifier script.
		/// </summary>
		/// <value>The get customer data by customer identifier script.</value>
		public static string GetCustomerDataByCustomerIdScript
		{
			get
			{
				// Customer table only, filtered by the customer id bind. With a single table in
				// FROM, the unqualified column name in the WHERE clause can only refer to the
				// customer table.
				return getCustomerDataByCustomerIdScript == null ?
					getCustomerDataByCustomerIdScript = "SELECT" +
						SelectCustomerColumnsString +
						CustomerFromClauseString +
						"WHERE " + LicenseViewerSchemaInfo.CUSTOMER_ID_COLUMN_NAME + " = :" + LicenseViewerSchemaInfo.CUSTOMER_ID_BIND_VARIABLE_NAME :
					getCustomerDataByCustomerIdScript;
			}
		}

		/// <summary>
		/// Gets the get customer data by user name script.
		/// </summary>
		/// <value>The get customer data by user name script.</value>
		public static string GetCustomerDataByUserNameScript
		{
			get
			{
				// Same shape as the customer id lookup, filtered on the user name column with the
				// user name bind.
				return getCustomerDataByUserNameScript == null ?
					getCustomerDataByUserNameScript = "SELECT" +
						SelectCustomerColumnsString +
						CustomerFromClauseString +
						"WHERE " + LicenseViewerSchemaInfo.CUSTOMER_USER_NAME_COLUMN_NAME + " = :" + LicenseViewerSchemaInfo.CUSTOMER_USER_NAME_BIND_VARIABLE_NAME :
					getCustomerDataByUserNameScript;
			}
		}

		/// <summary>
		/// Gets the get customer data by email script.
		/// </summary>
		/// <value>The get customer data by email script.</value>
		public static string GetCustomerDataByEmailScript
		{
			get
			{
				// Same shape again, filtered on the contact email column with the contact email
				// bind.
				return getCustomerDataByEmailScript == null ?
					getCustomerDataByEmailScript = "SELECT" +
						SelectCustomerColumnsString +
						CustomerFromClauseString +
						"WHERE " + LicenseViewerSchemaInfo.CUSTOMER_CONTACT_EMAIL_COLUMN_NAME + " = :" + LicenseViewerSchemaInfo.CUSTOMER_CONTACT_EMAIL_BIND_VARIABLE_NAME :
					getCustomerDataByEmailScript;
			}
		}
		#endregion

		#region Customer qualifier type table properties

		/// <summary>
		/// Caches for the customer qualifier type fragments and lookup script, each filled on first
		/// read.
		/// </summary>
		private static string selectCustomerQualifierTypeColumnsString;
		private static string customerQualifierTypeFromClause;
		private static string getCustomerQualifierTypeFromCodeScript;

		/// <summary>
		/// Gets the select customer qualifier type columns string.
		/// </summary>
		/// <value>The select customer qualifier type columns string.</value>
		public static string SelectCustomerQualifierTypeColumnsString
		{
			get
			{
				// Three columns from the qualifier type table (id, code, description), each
				// aliased with the qualifier type prefix.
				return selectCustomerQualifierTypeColumnsString == null ?
					selectCustomerQualifierTypeColumnsString = CreateSimpleSelectClause(
						new SimpleColumnSelect(LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_TABLE_ALIAS, LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_ID_COLUMN_NAME, LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_TABLE_PREFIX),
						new SimpleColumnSelect(LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_TABLE_ALIAS, LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_CODE_COLUMN_NAME, LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_TABLE_PREFIX),
						new SimpleColumnSelect(LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_TABLE_ALIAS, LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_DESCRIPTION_COLUMN_NAME, LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_TABLE_PREFIX)) :
					selectCustomerQualifierTypeColumnsString;
			}
		}

		/// <summary>
		/// Gets the customer qualifier type from clause.
		/// </summary>
		/// <value>The customer qualifier type from clause.</value>
		public static string CustomerQualifierTypeFromClause
		{
			get
			{
				// Produces " FROM <qualifier type table> <qualifier type alias> ".
				return customerQualifierTypeFromClause == null ?
					customerQualifierTypeFromClause = CreateSimpleFromClause(LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_TABLE_NAME, LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_TABLE_ALIAS) :
					customerQualifierTypeFromClause;
			}
		}

		/// <summary>
		/// Gets the get customer qualifier type from code script.
		/// </summary>
		/// <value>The get customer qualifier type from code script.</value>
		public static string GetCustomerQualifierTypeFromCodeScript
		{
			get
			{
				// Looks up qualifier type rows whose code, qualified with the type alias, equals
				// the type code bind.
				return getCustomerQualifierTypeFromCodeScript == null ?
					getCustomerQualifierTypeFromCodeScript = "SELECT" +
						SelectCustomerQualifierTypeColumnsString +
						CustomerQualifierTypeFromClause +
						"WHERE " + LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_TABLE_ALIAS + "." +
						LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_CODE_COLUMN_NAME + " = :" + LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_CODE_BIND_VARIABLE_NAME :
					getCustomerQualifierTypeFromCodeScript;
			}
		}

		#endregion

		#region Customer qualifier type value table properties

		/// <summary>
		/// Caches for the customer qualifier type value fragments and lookup script, each filled on
		/// first read.
		/// </summary>
		private static string customerQualifierTypeValueInnerJoinToCustomerQualiferTypeString;
		private static string selectCustomerQualifierTypeValueColumnsString;
		private static string customerQualifierTypeValueFromClause;
		private static string getCustomerQualifierValueFromTypeAndCodeScript;

		/// <summary>
		/// Gets the customer qualifier type value inner join to customer qualifer type string.
		/// </summary>
		/// <value>The customer qualifier type value inner join to customer qualifer type string.</value>
		public static string CustomerQualifierTypeValueInnerJoinToCustomerQualiferTypeString
		{
			get
			{
				// Joins the type value table under its alias on the qualifier type id. The base
				// argument passed here is the qualifier type table name, so the ON clause compares
				// against that name followed by the id column.
				return customerQualifierTypeValueInnerJoinToCustomerQualiferTypeString == null ?
					customerQualifierTypeValueInnerJoinToCustomerQualiferTypeString = CreateSimpleInnerJoin(LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_VALUE_TABLE_NAME, LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_VALUE_TABLE_ALIAS, LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_TABLE_NAME, LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_ID_COLUMN_NAME) :
					customerQualifierTypeValueInnerJoinToCustomerQualiferTypeString;
			}
		}

		/// <summary>
		/// Gets the select customer qualifier type value columns string.
		/// </summary>
		/// <value>The select customer qualifier type value columns string.</value>
		public static string SelectCustomerQualifierTypeValueColumnsString
		{
			get
			{
				// Two columns from the type value alias, the type id and the qualifier value, both
				// aliased with the customer qualifier type prefix.
				return selectCustomerQualifierTypeValueColumnsString == null ?
					selectCustomerQualifierTypeValueColumnsString = CreateSimpleSelectClause(
						new SimpleColumnSelect(LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_VALUE_TABLE_ALIAS, LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_ID_COLUMN_NAME, LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_TABLE_PREFIX),
						new SimpleColumnSelect(LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_VALUE_TABLE_ALIAS, LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_VALUE_COLUMN_NAME, LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_TABLE_PREFIX)) :
					selectCustomerQualifierTypeValueColumnsString;
			}
		}

		/// <summary>
		/// Gets the customer qualifier type value from clause.
		/// </summary>
		/// <value>The customer qualifier type value from clause.</value>
		public static string CustomerQualifierTypeValueFromClause
		{
			get
			{
				// Produces " FROM <type value table> <type value alias> ".
				return customerQualifierTypeValueFromClause == null ?
					customerQualifierTypeValueFromClause = CreateSimpleFromClause(LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_VALUE_TABLE_NAME, LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_VALUE_TABLE_ALIAS) :
					customerQualifierTypeValueFromClause;
			}
		}

		/// <summary>
		/// Gets the get customer qualifier value from type and code script.
		/// </summary>
		/// <value>The get customer qualifier value from type and code script.</value>
		public static string GetCustomerQualifierValueFromTypeAndCodeScript
		{
			get
			{
				// Value table, joined as built above, filtered by two binds: the qualifier type
				// code on the type alias and the qualifier value on the value alias. Both binds
				// must be supplied.
				return getCustomerQualifierValueFromTypeAndCodeScript == null ?
					getCustomerQualifierValueFromTypeAndCodeScript = "SELECT" +
						SelectCustomerQualifierTypeValueColumnsString +
						CustomerQualifierTypeValueFromClause +
						CustomerQualifierTypeValueInnerJoinToCustomerQualiferTypeString +
						"WHERE " + LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_TABLE_ALIAS + "." +
						LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_CODE_COLUMN_NAME + " = :" + LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_CODE_BIND_VARIABLE_NAME +
						" AND " + LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_VALUE_TABLE_ALIAS + '.' + LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_VALUE_COLUMN_NAME + " = :" + LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_VALUE_BIND_VARIABLE_NAME :
					getCustomerQualifierValueFromTypeAndCodeScript;
			}
		}
		#endregion

		#region Customer qualifier table property variables

		/// <summary>
		/// Caches for the customer qualifier fragments and scripts, each filled on first read of
		/// its property.
		/// </summary>
		private static string customerQualifierInnerJoinToCustomerString;
		private static string customerQualifierInnerJoinToCustomerQualifierTypeString;
		private static string selectCustomerQualifierColumnsString;
		private static string customerQualifierFromClause;
		private static string insertCustomerQualifierScript;
		private static string getCustomerQualifiersByCustomerIdScript;

		#endregion

		#region Customer qualifier table property properties

		/// <summary>
		/// Gets the customer qualifier inner join to customer string.
		/// </summary>
		/// <value>The customer qualifier inner join to customer string.</value>
		public static string CustomerQualifierInnerJoinToCustomerString
		{
			get
			{
				// Joins the customer qualifier table onto the customer alias by the customer id;
				// nothing in this class reads this property.
				return customerQualifierInnerJoinToCustomerString == null ?
					customerQualifierInnerJoinToCustomerString = CreateSimpleInnerJoin(LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TABLE_NAME, LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TABLE_ALIAS, LicenseViewerSchemaInfo.CUSTOMER_TABLE_ALIAS, LicenseViewerSchemaInfo.CUSTOMER_ID_COLUMN_NAME) :
					customerQualifierInnerJoinToCustomerString;
			}
		}

		/// <summary>
		/// Gets the customer qualifier inner join to customer qualifier type string.
		/// </summary>
		/// <value>The customer qualifier inner join to customer qualifier type string.</value>
		public static string CustomerQualifierInnerJoinToCustomerQualifierTypeString
		{
			get
			{
				// Joins the customer qualifier table under its alias onto the qualifier type alias
				// by the qualifier type id column.
				return customerQualifierInnerJoinToCustomerQualifierTypeString == null ?
					customerQualifierInnerJoinToCustomerQualifierTypeString = CreateSimpleInnerJoin(LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TABLE_NAME, LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TABLE_ALIAS, LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_TABLE_ALIAS, LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_ID_COLUMN_NAME) :
					customerQualifierInnerJoinToCustomerQualifierTypeString;
			}
		}

		/// <summary>
		/// Gets the select customer qualifier columns string.
		/// </summary>
		/// <value>The select customer qualifier columns string.</value>
		public static string SelectCustomerQualifierColumnsString
		{
			get
			{
				// Three customer qualifier columns (type id, value, customer id), each aliased
				// with the customer qualifier prefix.
				return selectCustomerQualifierColumnsString == null ?
					selectCustomerQualifierColumnsString = CreateSimpleSelectClause(
						new SimpleColumnSelect(LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TABLE_ALIAS, LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_ID_COLUMN_NAME, LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TABLE_PREFIX),
						new SimpleColumnSelect(LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TABLE_ALIAS, LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_VALUE_COLUMN_NAME, LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TABLE_PREFIX),
						new SimpleColumnSelect(LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TABLE_ALIAS, LicenseViewerSchemaInfo.CUSTOMER_ID_COLUMN_NAME, LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TABLE_PREFIX)) :
					selectCustomerQualifierColumnsString;
			}
		}

		/// <summary>
		/// Gets the customer qualifier from clause.
		/// </summary>
		/// <value>The customer qualifier from clause.</value>
		public static string CustomerQualifierFromClause
		{
			get
			{
				// Produces " FROM <customer qualifier table> <customer qualifier alias> ".
				return customerQualifierFromClause == null ?
					customerQualifierFromClause = CreateSimpleFromClause(LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TABLE_NAME, LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TABLE_ALIAS) :
					customerQualifierFromClause;
			}
		}

		/// <summary>
		/// Gets the insert customer qualifier script.
		/// </summary>
		/// <value>The insert customer qualifier script.</value>
		public static string InsertCustomerQualifierScript
		{
			get
			{
				// Three columns bound in the same order as their binds, with no RETURNING clause,
				// so no generated key comes back.
				return insertCustomerQualifierScript == null ?
					insertCustomerQualifierScript = "INSERT INTO " + LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TABLE_NAME + " (" +
						LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_ID_COLUMN_NAME + ", " +
						LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_VALUE_COLUMN_NAME + ", " +
						LicenseViewerSchemaInfo.CUSTOMER_ID_COLUMN_NAME + ")" +
						" VALUES (" + ":" + LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_ID_BIND_VARIABLE_NAME + ", " +
						":" + LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_VALUE_BIND_VARIABLE_NAME + ", " +
						":" + LicenseViewerSchemaInfo.CUSTOMER_ID_BIND_VARIABLE_NAME + ")" :
					insertCustomerQualifierScript;
			}
		}

		/// <summary>
		/// Gets the get customer qualifiers by customer identifier script.
		/// </summary>
		/// <value>The get customer qualifiers by customer identifier script.</value>
		public static string GetCustomerQualifiersByCustomerIdScript
		{
			get
			{
				// Customer qualifier select list and FROM, followed by the join built in
				// CustomerQualifierInnerJoinToCustomerQualifierTypeString, then a WHERE on the
				// qualifier alias's customer id compared with the customer id bind.
				return getCustomerQualifiersByCustomerIdScript == null ?
					getCustomerQualifiersByCustomerIdScript = "SELECT" +
						SelectCustomerQualifierColumnsString +
						CustomerQualifierFromClause +
						CustomerQualifierInnerJoinToCustomerQualifierTypeString +
						"WHERE " + LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TABLE_ALIAS + "." +
						LicenseViewerSchemaInfo.CUSTOMER_ID_COLUMN_NAME + " = :" + LicenseViewerSchemaInfo.CUSTOMER_ID_BIND_VARIABLE_NAME :
					getCustomerQualifiersByCustomerIdScript;
			}
		}
		#endregion

		#region Shared methods
		/// <summary>
		/// The format reuses {1} and {2}, so the common column must have the same name in both
		/// tables. For join table CUSTOMER, alias c, column CUSTOMER_ID and base alias l, the
		/// result is "INNER JOIN CUSTOMER c ON c.CUSTOMER_ID = l.CUSTOMER_ID" followed by
		/// Environment.NewLine, which separates it from whatever clause comes next.
		/// </summary>
		private static string CreateSimpleInnerJoin(string joinTableName, string joinTableAlias, string baseTableAlias, string commonColumnName)
		{
			return string.Format("INNER JOIN {0} {1} ON {1}.{2} = {3}.{2}{4}", joinTableName, joinTableAlias, commonColumnName, baseTableAlias, Environment.NewLine);
		}

		/// <summary>
		/// The result alias is the prefix written directly before the column name, with no
		/// separator. Table alias l, column SIGNATURE and prefix L_ yield "l.SIGNATURE AS
		/// L_SIGNATURE", while an empty prefix yields an alias equal to the column name.
		/// </summary>
		private static string CreateSimpleColumnSelect(SimpleColumnSelect simpleDatabaseSelect)
		{
			return string.Format("{0}.{1} AS {2}{1}", simpleDatabaseSelect.TableAlias, simpleDatabaseSelect.ColumnName, simpleDatabaseSelect.TablePrefix);
		}

		/// <summary>
		/// Each entry is appended as " expr," and the trailing comma is trimmed at the end. Two
		/// entries give " a.X AS PX, a.Y AS PY", which starts with the space that the "SELECT"
		/// literals rely on. No entries give an empty string, and a null array makes the foreach
		/// throw.
		/// </summary>
		private static string CreateSimpleSelectClause(params SimpleColumnSelect[] simpleColumnSelects)
		{
			StringBuilder selectClauseStringBuilder = new StringBuilder();

			foreach (SimpleColumnSelect simpleSelect in simpleColumnSelects)
			{
				selectClauseStringBuilder.Append(" " + CreateSimpleColumnSelect(simpleSelect) + ",");
			}

			// TrimEnd removes every trailing comma, but the loop leaves exactly one, so only the
			// separator after the last column is dropped and the commas between columns remain.
			return selectClauseStringBuilder.ToString().TrimEnd(',');
		}

		/// <summary>
		/// The spaces on both sides let callers concatenate a select list, this fragment and a JOIN
		/// or "WHERE" without adding separators; "SELECT a.X AS PX" + this gives "SELECT a.X AS PX
		/// FROM T a ".
		/// </summary>
		private static string CreateSimpleFromClause(string tableName, string tableAlias)
		{
			return string.Format(" FROM {0} {1} ", tableName, tableAlias);
		}
		#endregion
	}
}
