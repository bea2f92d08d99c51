/*
 * Parses a command-line tool's settings into a TParameters instance and prints usage help and a
 * JSON config sample. Options are registered by property name, with patterns and descriptions
 * taken from attributes or the reserved-parameter enum. Each registration goes into both the
 * Mono.Options OptionSet and the registeredParameters table. Init builds the instance in layers:
 * defaults, then an optional JSON file, then an app.config section, then the command line, where
 * later layers overwrite earlier ones. It then handles help, checks required parameters, raises
 * the logger level and calls FinishInit. Registration calls must happen before Init, because Init
 * parses with whatever the OptionSet holds at that moment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using NorveRel.Config.ConfigJsonParser;
using JetBrains.Annotations;
using Qualara.Common;
using Qualara.Db;
using Qualara.Exceptions;
using Qualara.IO;
using NorveRel.Config;
using NorveRel.Config.ConfigParser;
using log4net;
using Mono.Options;
using ICSharpCode.SharpZipLib.Zip;

namespace NorveRel.CommandLine
{
	/// <summary>
	/// Handles common command line tasks such as:
	///   - parsing command line parameters
	///   - loading parameters from json and application config files
	/// </summary>
	public class CommandLineTool<TParameters> : IUserConfirmation where TParameters : ToolParametersBase, new()
	{
		/// <summary>
		/// Receives all help, error and prompt output; the constructor rejects null.
		/// </summary>
		public readonly IMessageLogger Logger;
		
		/// <summary>
		/// Set at the start of Init, so Init runs its body only once; any later call returns false
		/// without parsing again.
		/// </summary>
		private bool initialized;

		/// <summary>
		/// Every option the tool accepts, parsed in Init and listed in help.
		/// AddCommandLineOnlyParameter removes a pattern before adding it, so registering the same
		/// pattern twice replaces it.
		/// </summary>
		protected readonly OptionSet OptionSet;

		/// <summary>
		/// Set by the help option's action during OptionSet.Parse; Init then prints detailed help
		/// and returns false.
		/// </summary>
		private bool helpRequested;

		/// <summary>
		/// Set together with parseConfigAction by SetAppConfigParseAction; the section is read only
		/// when the action is non-null.
		/// </summary>
		private string configSectionPath;
		private Action<TParameters, object> parseConfigAction;

		/// <summary>
		/// Keyed by TParameters property name. Drives required checks, value printing and JSON
		/// descriptions. The help and JSON-path options are not in it because they are added as
		/// command-line-only.
		/// </summary>
		private readonly IDictionary<string, ToolParameter> registeredParameters = new Dictionary<string, ToolParameter>();
		/// <summary>
		/// Names passed to RemoveParameter. AutoAddParameters skips them and the top-level JSON
		/// sample omits them; AddParameterInternal takes a name out again when it is re-registered.
		/// </summary>
		private readonly ISet<string> hiddenFromJsonParameters = new HashSet<string>();
		/// <summary>
		/// Property name mapped to the error text logged when that parameter is still null after
		/// Init's parsing.
		/// </summary>
		private readonly IDictionary<string, string> requiredParameters = new Dictionary<string, string>();

		/// <summary>
		/// Created lazily by GetParametersPropertyBag around whichever Parameters instance exists
		/// at its first call.
		/// </summary>
		private PropertyBag parametersPropertyBag;

		public string Description { get; set; } // one line description
		public string DetailedDescription { get; set; } // multi-line description
		public string RequiredUnnamedParametersUsage { get; set; }

		/// <summary>
		/// When false, Init called with an empty (non-null) args array prints the values and waits
		/// for a key before returning true.
		/// </summary>
		public bool AllowEmptyCommandLineNoWarning { get; set; }

		public TParameters Parameters { get; private set; }
		/// <summary>
		/// Assigned only when OptionSet.Parse leaves arguments over; otherwise it stays null.
		/// </summary>
		public IList<string> UnprocessedArguments { get; private set; } // arguments left after config application

		public bool HelpPrinted { get { return helpRequested; } }

		/// <summary>
		/// The default console logger shows messages up to warnings; ConfigureLogger may raise this
		/// for debug or verbose mode.
		/// </summary>
		public CommandLineTool(string greetingsMessage = null) :
			this(new ConsoleColoredMessageLogger() { MaxLogType = MessageType.Warning }, greetingsMessage)
		{
		}

		/// <summary>
		/// Registers the four standard switches, which set their flag to true whatever value is
		/// given. It also registers the JSON path option with a no-op action, because Init reads
		/// that path in a separate pre-parse. Help is added last so its text can reflect whether
		/// JSON is enabled.
		/// </summary>
		protected CommandLineTool([NotNull] IMessageLogger logger, string greetingsMessage = null)
		{
			Logger = logger ?? throw new ArgumentNullException("logger");

			OptionSet = new OptionSet();

			// The header is printed as soon as the tool is constructed, before any argument is
			// parsed.
			QualaraUtil.PrintProgramHeader(greetingsMessage, null, typeof(TParameters));

			// default parameters
			AddParameter(nameof(ToolParametersBase.VerboseMode), (cfg, v) => cfg.VerboseMode = true);
			AddParameter(nameof(ToolParametersBase.TestMode), (cfg, v) => cfg.TestMode = true);
			AddParameter(nameof(ToolParametersBase.DebugMode), (cfg, v) => cfg.DebugMode = true);
			AddParameter(nameof(ToolParametersBase.ForceYes), (cfg, v) => cfg.ForceYes = true);
			AddReservedCommandLineOnlyParameter(ToolReservedParameters.JsonConfigFilePath, (cfg, v) => { });

			// Must follow the JSON option registration, since the help description depends on
			// IsJsonEnabled.
			UpdateHelpParameter();
		}

		/// <summary>
		/// Automatically adds discovered parameter bindings from the Parameters class' properties.
		/// This implies usage of <see cref="ToolParameterAttribute"/> in the <see cref="Parameters"/> class.
		/// </summary>
		public void AutoAddParameters()
		{
			var configType = typeof(TParameters);
			// Reserved references are handled first. Because names already registered are skipped,
			// a member carrying both attributes is bound through its reserved pattern, and the
			// constructor's four defaults are never re-added.
			AutoAddParameters<ToolReservedParameterReferenceAttribute>(configType);
			AutoAddParameters<ToolParameterAttribute>(configType);
		}

		/// <summary>
		/// Reflects over properties and fields of configType marked with TA and picks a
		/// string-to-value parser from the member type. It wraps the parser in a reflective setter,
		/// registers it through AddParameter and marks it required when the attribute's Required
		/// text is non-empty. A member type with no parser throws here, at registration time rather
		/// than during parsing.
		/// </summary>
		private void AutoAddParameters<TA>(Type configType) where TA : Attribute, ISupportsRequired
		{
			var ps = ReflectionUtils.GetPropertiesWithAttribute<TA>(configType, true, true);
			foreach (var mi in ps)
			{
				if (registeredParameters.ContainsKey(mi.Name) || hiddenFromJsonParameters.Contains(mi.Name))
					continue;

				Func<string, object> parseValue;
				// Parsers by type: strings are stored as given, bools become true whatever the
				// value, NumId goes through NumId.TryParse, numerics go through
				// Convert.ChangeType, and string collections are split on commas.
				if (mi.ValueType == typeof(string))
					parseValue = v => v;
				else if (mi.ValueType == typeof(bool))
					parseValue = v => true; // value doesn't really matter for boolean light switches
				else if (mi.ValueType == typeof(NumId) || mi.ValueType == typeof(NumId?))
					parseValue = v => ParseNumIdParameter(v, mi.Name);
				else if (QualaraUtil.IsNumeric(mi.ValueType))
					parseValue = v => ParseNumericParameter(v, mi.ValueType, mi.Name);
				else if (typeof(ICollection<string>).IsAssignableFrom(mi.ValueType))
					parseValue = v => ParseDistinctStringCollectionParameter(v, mi.Name, "values");
				else throw new QualaraException("Unknown value type for parameter " + mi.Name + ": " + ReflectionUtils.ToReadableTypeName(mi.ValueType));

				Action<TParameters, string> action;

				// Properties are written through their setter via reflection, fields through
				// FieldInfo.SetValue; other member kinds are rejected.
				if (mi.Property != null)
					action = (config, value) => mi.Property.SetMethod.Invoke(config, new[] { parseValue(value) });
				else if (mi.Field != null)
					action = (config, value) => mi.Field.SetValue(config, parseValue(value));
				else throw new QualaraException(string.Format("Unsupported class member {0}; expected a property or a field, but got {1}", mi.Name, mi.Member.MemberType));

				// No pattern or description is passed, so AddParameter reads both from the
				// member's attributes.
				AddParameter(mi.Name, action);

				var requiredErrorText = mi.Attribute.Required;
				if (!string.IsNullOrEmpty(requiredErrorText))
					SetParameterRequired(mi.Name, requiredErrorText);
			}
		}

		public static NumId ParseNumIdParameter(string str, string parameterName)
		{
			NumId id;
			if (NumId.TryParse(str, out id))
				return id;
			// Any text NumId.TryParse rejects becomes a ParameterFormatException naming the
			// parameter and the offending text.
			throw new ParameterFormatException(parameterName, "a 64-bit integer value", str);
		}

		public static object ParseNumericParameter(string str, Type targetType, string parameterName)
		{
			try
			{
				// Convert.ChangeType uses the current culture; for example "42" to Int32 gives 42,
				// while "4.2" to Int32 fails and is rethrown as ParameterFormatException with the
				// original as inner exception.
				return Convert.ChangeType(str, targetType);
			}
			catch (Exception ex)
			{
				throw new ParameterFormatException(parameterName, "a numeric value of type " + targetType.Name, str, ex);
			}
		}

		public static ICollection<string> ParseDistinctStringCollectionParameter(string str, string parameterName, string what)
		{
			// Null or empty input is a format error. Otherwise items are split on commas without
			// trimming, so "a,b,a" yields {"a","b"}, " b" keeps its space and "a,,b" includes an
			// empty item.
			if (string.IsNullOrEmpty(str))
				throw new ParameterFormatException(parameterName, what);
			try
			{
				var set = new HashSet<string>();
				foreach (var item in str.Split(','))
					set.Add(item);
				return set;
			}
			catch (Exception ex)
			{
				throw new ParameterFormatException(parameterName, "a comma-separated list of " + what, str, ex);
			}
		}

		/// <summary>
		/// Initializes (or re-initilizes) tool and loads up its parameters.
		/// </summary>
		/// <param name="args">Command line arguments.</param>
		/// <param name="allowUnknownArgs"></param>
		/// <returns>True if there is no reason for tool not continuing (e.g. is not asked for help etc.)</returns>
		public bool Init(string[] args = null, bool allowUnknownArgs = false)
		{
			if (initialized)
				return false;
			initialized = true;
			try
			{
				// A fresh instance holds the class defaults and is the base layer every later
				// source overwrites.
				Parameters = new TParameters();
				if (IsJsonEnabled())
				{
					// json preparse for loading.json content as default value
					string jsonPath = "config.json";
					// The pre-parse uses a separate OptionSet holding only the JSON pattern, so
					// all other arguments are simply returned unmatched and ignored here. With no
					// option given the path stays "config.json"; an empty value skips JSON
					// loading.
					ToolParameterAttribute jsonParameterAttribute = GetReservedParameterDetails(ToolReservedParameters.JsonConfigFilePath);
					OptionSet jsonPreloadCmdLineParser = new OptionSet()
					{
						{ jsonParameterAttribute.Pattern, jsonParameterAttribute.Description, v => jsonPath = v }
					};
					jsonPreloadCmdLineParser.Parse(args ?? new string[0]);

					if (!string.IsNullOrEmpty(jsonPath))
					{
						// FileNotFoundException is swallowed, so a missing file leaves the
						// defaults in place; an empty file or parse errors propagate to the outer
						// catch.
						try
						{
							// CreateParametersFromJson may return default(TParameters), which is
							// null for a class, when the source yields no file; the defaults are kept then.
							Parameters = CreateParametersFromJson(jsonPath) ?? Parameters;
						}
						catch (FileNotFoundException)
						{
						}
					}
				}
				// The app.config action runs on the instance already filled from JSON, and the
				// command line parsed next overwrites both.
				ParseParametersFromConfigFile(Parameters);
				if (args != null)
				{
					// OptionSet.Parse invokes the matching option actions and returns the
					// arguments it did not match.
					List<string> parameters = OptionSet.Parse(args);
					if (parameters.Count > 0)
					{
						UnprocessedArguments = parameters;
						if (!allowUnknownArgs)
							throw new Exception("Unprocessed arguments: " + String.Join(",", parameters));
					}
				}
				// Help is checked only after the full parse, so a help request wins over missing
				// required parameters.
				if (helpRequested)
				{
					PrintHelp(true);
					return false;
				}
				if (!CheckForRequiredParameters())
				{
					PrintHelp();
					return false;
				}
				// Runs after all sources are applied, so DebugMode or VerboseMode set in JSON,
				// app.config or arguments all take effect.
				ConfigureLogger();
				FinishInit();
			}
			catch (Exception ex)
			{
				// The exception object itself is passed to the logger only in debug mode, or when
				// no Parameters instance exists; short usage help follows.
				Logger.LogError(ex.FullMessage(), Parameters == null || Parameters.DebugMode ? ex : null);
				PrintHelp();
				return false;
			}
			// Init(null) never pauses; only an explicitly empty argument array triggers the value
			// listing and key wait.
			if (!AllowEmptyCommandLineNoWarning && args != null && args.Length == 0)
			{
				using (Logger.TemporaryIncreaseLogLevel(MessageType.Debug))
				{
					PrintParameterValues();
					WaitForUserAnyKeyInput("\nReady to process. Press any key to continue...", MessageType.Error);
				}
			}
			return true;
		}

		/// <summary>
		/// Adds a command line parameter, where pattern and description are taken
		/// from the relevant properties' attributes.
		/// This method is suitable when pattern ends with "=VALUE" and the relevant
		/// property in parameter class is a string, which will get automatically
		/// set with what user puts onto command line for this parameter.
		/// </summary>
		/// <param name="propertyName">Name of a property in <see cref="TParameters"/> class</param>
		/// <param name="action">Custom action to be performed, if left null, the value is stored into the string property</param>
		/// <param name="pattern">override pattern if attribute pattern syntax is violated</param>
		/// <param name="description">override description if attribute description syntax is violated</param>
		public void AddParameter([NotNull] string propertyName, Action<TParameters, string> action = null, string pattern = null, string description = null)
		{
			// Attributes are consulted only when pattern or description is missing; a missing
			// attribute is then an error even if one of the two was supplied.
			if (pattern == null || description == null)
			{
				var details = GetParameterDetailsFromAttributes(propertyName);
				if (details == null)
					throw new Exception("Property '" + propertyName + "' does not have 'ToolParameterAttribute' or 'ToolReservedParameterReferenceAttribute' attributes so we cannot define command line pattern and/or description (or the given property doesn't exist at all)");
				if (pattern == null)
					pattern = details.Pattern;
				if (description == null)
					description = details.Description;
			}
			AddParameterInternal(propertyName, pattern, description, action);
		}

		/// <summary>
		/// Adds a command line parameter, where pattern and description are taken
		/// from well-known set of options (<see cref="ToolReservedParameters"/>)
		/// </summary>
		/// <param name="propertyName">Name of the property where parameter value will be stored (in <see cref="TParameters"/> class)</param>
		/// <param name="parameter">well-known parameter (you already know its pattern)</param>
		/// <param name="action">Custom action to be performed, if left null, the value is stored into the string property</param>
		/// <param name="description">desription of the parameter (overrides default description for well-known parameter if sepecified)</param>
		public void AddParameter([NotNull] string propertyName, ToolReservedParameters parameter, Action<TParameters, string> action = null, string description = null)
		{
			// Pattern always comes from the reserved enum member; only the description can be
			// overridden.
			var details = GetReservedParameterDetails(parameter);
			var desc = description ?? details.Description;
			AddParameterInternal(propertyName, details.Pattern, desc, action);
		}

		public void AddCommandLineOnlyParameter([NotNull] string pattern, [NotNull] string description, Action<TParameters, string> action)
		{
			// Removing first lets a pattern be re-added with a new description or action. The
			// action reads Parameters when invoked, so it writes into whichever instance Init
			// created.
			OptionSet.Remove(pattern);
			OptionSet.Add(pattern, description, v => action(Parameters, v));
		}

		public void RemoveParameter([NotNull] string propertyName)
		{
			// Added to the hidden set even when the name was never registered, so
			// AutoAddParameters will not register it later and the JSON sample will not show it.
			hiddenFromJsonParameters.Add(propertyName);
			ToolParameter parameter;
			if (!registeredParameters.TryGetValue(propertyName, out parameter))
				return;
			registeredParameters.Remove(propertyName);
			OptionSet.Remove(parameter.Pattern);
			requiredParameters.Remove(propertyName);
		}

		public virtual void RemoveDefaultParameters(bool keepDebugAndVerbose = false)
		{
			// ForceYes and TestMode are always removed; DebugMode and VerboseMode stay when
			// keepDebugAndVerbose is true.
			RemoveParameter(nameof(ToolParametersBase.ForceYes));
			RemoveParameter(nameof(ToolParametersBase.TestMode));
			if (!keepDebugAndVerbose)
			{
				RemoveParameter(nameof(ToolParametersBase.DebugMode));
				RemoveParameter(nameof(ToolParametersBase.VerboseMode));
			}
		}
		/// <summary>
		/// Used for tools with JSON support, that wish to disable support for JSON parameters.
		/// </summary>
		public void DisableJsonSupport()
		{
			var parameterDetails = GetReservedParameterDetails(ToolReservedParameters.JsonConfigFilePath);
			// Without this option IsJsonEnabled becomes false, which turns off the JSON pre-parse
			// in Init and the JSON sample in help; help is re-registered so its text drops the
			// JSON mention.
			OptionSet.Remove(parameterDetails.Pattern);
			UpdateHelpParameter();
		}

		/// <summary>
		/// Overrides command line description for a parameter (e.g. if it conflicts with its documentation reference attribute)
		/// Command line description is used when printing help.
		/// </summary>
		/// <param name="propertyName"></param>
		/// <param name="description"></param>
		public void OverrideCommandLineParameterDescription(string propertyName, [NotNull] string description)
		{
			ToolParameter p;
			if (registeredParameters.TryGetValue(propertyName, out p))
			{
				// Mutating the stored ToolParameter also changes the description in the JSON
				// sample; re-adding the option replaces its help text in the OptionSet.
				p.Description = description;
				AddCommandLineOnlyParameter(p.Pattern, p.Description, p.Action);
			}
		}

		/// <summary>
		/// Make particular parameter flagged as required, when missing, tool will display error specified in parameter.
		/// </summary>
		/// <param name="parameter">The name of parameter in Parameters class</param>
		/// <param name="errorText">Error text displayed, when the parameter is not present</param>
		public void SetParameterRequired([NotNull] string parameter, [NotNull] string errorText)
		{
			// The parameter must be registered first, and its pattern must take a value, because a
			// required check looks for a null value.
			if (!registeredParameters.ContainsKey(parameter))
				throw new Exception("You set required parameter which is not registered in the tool");
			ToolParameter p = registeredParameters[parameter];
			if (p.Pattern != null)
				ValidateIfPatternWithValue(p.Pattern);
			requiredParameters[parameter] = errorText;
		}

		/// <summary>
		/// Make a parameter optional that was possibly previously set as required
		/// </summary>
		/// <param name="propertyName"></param>
		public void SetParameterOptional([NotNull] string propertyName)
		{
			requiredParameters.Remove(propertyName);
		}

		/// <summary>
		/// Parse configuration section from the application configuration file
		/// </summary>
		/// <param name="configSectionPath">xml notation: section1/section2</param>
		/// <param name="parseConfigAction">Action to parse the XmlSectionHandler.</param>
		public void SetAppConfigParseAction([NotNull] string configSectionPath, [NotNull] Action<TParameters, object> parseConfigAction)
		{
			// Only stored here; Init reads the section through ConfigurationManager.GetSection, so
			// this must be called before Init.
			this.configSectionPath = configSectionPath;
			this.parseConfigAction = parseConfigAction;
		}

		public void PrintHelp(bool detailed = false)
		{
			using (Logger.TemporaryIncreaseLogLevel(MessageType.Info))
			{
				if (detailed && !String.IsNullOrEmpty(Description))
					Logger.WriteLine(Description);

				var requiredUnnamed = String.IsNullOrEmpty(RequiredUnnamedParametersUsage) ? "" : RequiredUnnamedParametersUsage + " ";

				var requiredParams = "";
				// Each required parameter with a pattern adds its first prefixed option name
				// followed by "=VALUE" to the usage line, in the order the required table yields
				// them.
				foreach (var patternWithPrefix in (from kv in requiredParameters select registeredParameters[kv.Key].Pattern).Where(p => p != null))
					requiredParams += GetPatternFirstItemWithPrefix(patternWithPrefix) + "=VALUE ";

				Logger.WriteLine("\nUsage: " + QualaraUtil.GetProgramName() + " " + requiredUnnamed + requiredParams + "[OPTIONS]+");
				Logger.WriteLine("Parameters:");
				// Mono.Options writes option descriptions to a TextWriter, so they are captured in
				// a memory stream and logged as a single string.
				using (MemoryStream stream = new MemoryStream())
				{
					using (StreamWriter sw = new StreamWriter(stream))
					{
						OptionSet.WriteOptionDescriptions(sw);
						sw.Flush();
						stream.Seek(0, SeekOrigin.Begin);
						Logger.WriteLine(Encoding.ASCII.GetString(stream.ToArray()));
					}
				}
				if (detailed)
				{
					if (!String.IsNullOrEmpty(DetailedDescription))
						Logger.WriteLine(DetailedDescription);
					// The JSON format sample appears only in detailed help, that is, when help was
					// explicitly requested.
					if (IsJsonEnabled())
					{
						Logger.WriteLine("Format of Json config file:");
						Logger.WriteLine(PrintJson());
					}
				}

			}
		}

		public void ConfigureLogger()
		{
			// The level is only ever raised, never lowered; DebugMode takes precedence over
			// VerboseMode when both are set.
			if (Parameters.DebugMode)
			{
				if (Logger.MaxLogType < MessageType.Debug)
					Logger.MaxLogType = MessageType.Debug;
			}
			else if (Parameters.VerboseMode)
			{
				if (Logger.MaxLogType < MessageType.Info)
					Logger.MaxLogType = MessageType.Info;
			}
		}

		public bool GetUserConfirmation([NotNull] string question)
		{
			Logger.Write(question);
			// With ForceYes the answer is logged as "Y" without reading the console.
			if (Parameters.ForceYes)
			{
				Logger.WriteLine("Y");
				return true;
			}
			bool isConfirmed = GetYesNoAnswerFromConsole();
			Logger.WriteLine(isConfirmed ? "Y" : "N");
			return isConfirmed;
		}

		public void WaitForUserAnyKeyInput(string prompt = null, MessageType messageType = MessageType.Info)
		{
			if (!String.IsNullOrEmpty(prompt))
				Logger.WriteLine(messageType, prompt);
			WaitForKeyFromConsole();
		}

		public void PrintParameterValues()
		{
			// The first pass finds the widest name among non-null values, false booleans included.
			// The second prints non-boolean values and the third prints only true booleans. For
			// example, names "Host" and "TrackName" give width 9, so "Host:" is padded to 10
			// characters plus a space.
			PropertyBag pb = GetParametersPropertyBag();
			int maxNameLength = 0;
			foreach (string paramName in registeredParameters.Keys)
			{
				if (pb[paramName] == null)
					continue;
				int nameLen = paramName.Length;
				if (nameLen > maxNameLength)
					maxNameLength = nameLen;
			}
			foreach (KeyValuePair<string, ToolParameter> kv in registeredParameters)
			{
				string paramName = kv.Key;
				if (typeof(bool).IsAssignableFrom(pb.GetPropertyType(paramName)))
					continue;
				object paramValue = pb[paramName];
				if (paramValue != null)
					PrintParameterValue(Logger, paramName, paramValue.ToString(), maxNameLength);
			}
			foreach (KeyValuePair<string, ToolParameter> kv in registeredParameters)
			{
				string paramName = kv.Key;
				if (!typeof(bool).IsAssignableFrom(pb.GetPropertyType(paramName)))
					continue;
				bool? paramValue = pb[paramName] as bool?;
				if (paramValue.HasValue && paramValue.Value)
					PrintParameterValue(Logger, paramName, "true", maxNameLength);
			}
		}

		public static void PrintParameterValue(IMessageLogger logger, string name, string value, int padding = 0)
		{
			// PadRight(padding + 1) accounts for the colon; an empty value prints nothing at all.
			var nameWithColon = (name + ":").PadRight(padding + 1);
			if (!String.IsNullOrEmpty(value))
				logger.WriteLine(nameWithColon + " " + value);
		}

		/// <summary>
		/// One registered option: its Mono.Options pattern, help text and the action that stores
		/// the parsed value.
		/// </summary>
		protected class ToolParameter
		{
			public string Pattern;
			public string Description;
			public Action<TParameters, string> Action;
		}

		protected void AddParameterInternal([NotNull] string propertyName, string pattern, string description, Action<TParameters, string> action = null)
		{
			// Re-registering a previously removed name makes it visible again to the JSON sample.
			hiddenFromJsonParameters.Remove(propertyName);
			if (action == null)
			{
				// Without an explicit action only string properties are accepted; the raw
				// command-line text is then stored through the property bag.
				Type propType = ReflectionUtils.GetPropertyType<TParameters>(propertyName);
				if (propType == null)
					throw new Exception(String.Format("Property '{0}' is not found in {1} class", propertyName, typeof(TParameters)));
				if (!ReflectionUtils.IsNullableType(propType) || (propType != typeof(string) && !propType.IsSubclassOf(typeof(string))))
					throw new Exception("Property '" + propertyName + "' is not of string type, so it can't automatically receive string values from commandline");
				// The bag is fetched when the option fires, which is during Init after Parameters
				// exists.
				action = (c, v) => GetParametersPropertyBag()[propertyName] = v;
			}

			ToolParameter toolParameter = new ToolParameter()
			{
				Pattern = pattern,
				Description = description,
				Action = action
			};
			// A later registration under the same property name overwrites the earlier
			// ToolParameter.
			registeredParameters[propertyName] = toolParameter;
			AddCommandLineOnlyParameter(toolParameter.Pattern, toolParameter.Description, toolParameter.Action);
		}

		private bool IsJsonEnabled()
		{
			var jsonArg = GetReservedParameterDetails(ToolReservedParameters.JsonConfigFilePath);
			// JSON support is on exactly while the reserved JSON option is present in the
			// OptionSet.
			return OptionSet.Contains(jsonArg.Pattern);
		}

		private TParameters CreateParametersFromJson(string filePath)
		{
			// Reads only the first file the source yields; an empty file throws, and parser errors
			// throw ConfigJsonParsingException with the parser's messages. When the source yields
			// no file, default(TParameters) is returned.
			using (var configSource = FileSourceFactory.GetFileSource(filePath))
				if (configSource.NextFile())
				{
					string json = new StreamReader(configSource.CurrentFileStream).ReadToEnd();
					if (json.Length == 0)
						throw new QualaraException("JSON file is empty");

					ConfigParser<TParameters> configParser = new ConfigParser<TParameters>(false);
					var result = configParser.Parse(json);
					if (result.Error)
					{
						throw new ConfigJsonParsingException(result.Messages);
					}
					return result.Result;
				}
			return default(TParameters);
		}

		private void ParseParametersFromConfigFile(TParameters parameters)
		{
			if (parseConfigAction != null)
			{
				var section = ConfigurationManager.GetSection(configSectionPath);
				parseConfigAction(parameters, section);
			}
		}

		private void UpdateHelpParameter()
		{
			// The help text depends on IsJsonEnabled, so this must be re-run whenever the JSON
			// option is added or removed.
			string helpDescription = IsJsonEnabled() ?
				"Show this message, display sample json and exit" :
				"Show this message and exit";
			AddReservedCommandLineOnlyParameter(ToolReservedParameters.Help, (cfg, v) => helpRequested = true, helpDescription);
		}

		protected void AddReservedCommandLineOnlyParameter(ToolReservedParameters parameter, Action<TParameters, string> action, string description = null)
		{
			var details = GetReservedParameterDetails(parameter);
			AddCommandLineOnlyParameter(details.Pattern, description ?? details.Description, action);
		}

		protected bool CheckForRequiredParameters()
		{
			// Stops at the first required parameter that is still null, logs its error text and
			// returns false. A required member of non-nullable type throws instead, and Init
			// catches it.
			PropertyBag pb = GetParametersPropertyBag();
			foreach (KeyValuePair<string, string> kv in requiredParameters)
			{
				string paramName = kv.Key;
				if (!ReflectionUtils.IsNullableType(pb.GetPropertyType(paramName)))
					throw new Exception("The parameter '" + paramName + "' you set as required is not of nullable type");
				if (pb[paramName] == null)
				{
					LogRequiredParameterMissing(paramName, kv.Value);
					return false;
				}
			}
			return true;
		}

		public void LogRequiredParameterMissing([NotNull] string paramName,
			[NotNull] string errorText)
		{
			// The error text gets a new line listing where to supply the value, e.g. "(in command
			// line 'PATTERN', in json 'ConnectionName')"; the JSON part appears only when JSON is
			// enabled.
			errorText += Environment.NewLine;
			errorText += "(in command line '" + registeredParameters[paramName].Pattern + "'";
			if (IsJsonEnabled())
				errorText += ", in json '" + paramName + "'";
			errorText += ")";
			Logger.LogError(errorText);
		}

		/// <summary>
		/// Hook run last in a successful Init, after the logger is configured; exceptions it throws
		/// are caught by Init and make it return false.
		/// </summary>
		protected virtual void FinishInit()
		{
		}

		protected bool GetYesNoAnswerFromConsole()
		{
			while (true)
			{
				// Any key other than Y or N is ignored and the loop keeps waiting.
				switch (WaitForKeyFromConsole().Key)
				{
					case ConsoleKey.Y:
						return true;
					case ConsoleKey.N:
						return false;
					default:
						break;
				}
			}
		}

		protected ConsoleKeyInfo WaitForKeyFromConsole(bool displayKey = false)
		{
			// ReadKey's intercept flag is the inverse of displayKey, so by default the pressed key
			// is not echoed.
			return Console.ReadKey(!displayKey);
		}

		protected ToolParameterAttribute GetReservedParameterDetails(ToolReservedParameters parameter)
		{
			// Reserved options keep their pattern and description in a ToolParameterAttribute on
			// the enum member.
			return ReflectionUtils.GetEnumAttribute<ToolParameterAttribute>(parameter);
		}

		protected ToolParameter GetParameterDetailsFromAttributes(string propertyName)
		{
			string overridenDescription = null;
			ToolParameterAttribute details = null;
			// A reserved reference takes precedence over a ToolParameterAttribute, and its
			// OverridenDescription replaces the reserved description. Null is returned when
			// neither attribute exists, and the result's Action is left null.
			var att = ReflectionUtils.GetMemberAttribute<TParameters, ToolReservedParameterReferenceAttribute>(propertyName);
			if (att != null)
			{
				details = GetReservedParameterDetails(att.ReservedParameter);
				overridenDescription = att.OverridenDescription;
			}

			if (details == null)
				details = ReflectionUtils.GetMemberAttribute<TParameters, ToolParameterAttribute>(propertyName);

			if (details == null)
				return null;

			return new ToolParameter()
			{
				Pattern = details.Pattern,
				Description = overridenDescription ?? details.Description
			};
		}

		private void ValidateIfPatternWithValue(string pattern)
		{
			// Only "=" counts; a pattern ending any other way is rejected.
			if (!pattern.EndsWith("="))
				throw new ArgumentException("Parameter must accept VALUE (pattern must end with '=') to make it optional or required");
		}

		protected PropertyBag GetParametersPropertyBag()
		{
			if (Parameters == null)
				throw new Exception("GetParametersPropertyBag method is called too early, Parameters instance is not yet created");
			// Cached after the first call, so it keeps wrapping the instance that existed at that
			// moment.
			return parametersPropertyBag ?? (parametersPropertyBag = new PropertyBag(Parameters, true));
		}

		/// <summary>
		/// From given command line option pattern returns first name with "-" or "--" prefix which are stored in the same order
		/// as they appear in command line (these prefixes aren't parsed by Mono.Options).
		/// </summary>
		/// <param name="pattern">Command line option pattern (e.g. "a|abc=|def=")</param>
		/// <returns>First item from pattern prefixed with either "-" or "--" (e.g. "-a" for given pattern)</returns>
		protected string GetPatternFirstItemWithPrefix(string pattern)
		{
			// The prefix comes from the OptionSet, because Option.ParsePattern returns names
			// without it.
			string nameWihoutPrefix = Option.ParsePattern(pattern)[0];
			return OptionSet.GetNamePrefix(nameWihoutPrefix) + nameWihoutPrefix;
		}
		protected string GetPatternFirstItemWithPrefix(ToolReservedParameters parameter)
		{
			return GetPatternFirstItemWithPrefix(GetReservedParameterDetails(parameter).Pattern);
		}

		private string PrintJson()
		{
			// A fresh default instance is used, so the "default:" comments show class defaults,
			// not values loaded from JSON or the command line.
			PropertyBag parametersContainer = new PropertyBag(Activator.CreateInstance(typeof(TParameters)), true);
			return PrintTypeAsJson(parametersContainer, null, typeof(TParameters), validateFirstLevelParameters: true);
		}

		/// <summary>
		/// Renders a JSON-like shape of a type. Value types, strings and nullables give an empty
		/// string, so the caller's sample value fills that slot. Enumerables with at most one
		/// generic argument render as "[element shape]". Other types render as braces listing each
		/// property with an optional description comment, a sample or nested shape, and a
		/// "default:" comment.
		/// </summary>
		private string PrintTypeAsJson(PropertyBag propertyBag, string propertyPath, Type type, string newLinePrefix = "",
			bool addDescriptionComments = true, bool validateFirstLevelParameters = false)
		{
			Func<string, string> printValue = (localPropertyPath) =>
			{
				// A non-string enumerable is joined with ", " inside brackets for arrays or braces
				// otherwise, e.g. a string[] {"a","b"} gives "[a, b]". Bools print in lowercase
				// and null prints "no value"; any lookup exception yields null, so no default
				// comment is written.
				if (propertyBag != null && !string.IsNullOrEmpty(localPropertyPath))
					try
					{
						var v = propertyBag[localPropertyPath];
						var vt = v?.GetType();
						if (vt != null && vt.GetInterface("IEnumerable") != null && vt != typeof(string) && !vt.IsSubclassOf(typeof(string)))
						{
							var arrayOf = QualaraUtil.JoinString(v as IEnumerable, ", ");
							if (vt.IsArray)
								return "[" + arrayOf + "]";
							else
								return "{" + arrayOf + "}";
						}
						if (v is bool)
							return (bool)v ? "true" : "false";
						return v?.ToString() ?? "no value";
					}
					catch { }
				return null;
			};
			Func<PropertyInfo, string, string> printSampleValue = (pInfo, localPropertyPath) =>
			{
				if (propertyBag != null && !string.IsNullOrEmpty(localPropertyPath))
					try
					{
						var v = propertyBag[localPropertyPath];
						// For bools the sample is the opposite of the current value (default false
						// shows sample true), showing how to change it; other types use
						// ParameterSampleValueAttribute when present.
						if (v is bool)
							return ((bool)v) ? "false" : "true";
						var atts = pInfo.GetCustomAttribute<ParameterSampleValueAttribute>();
						if (atts != null)
							return atts.Value;
					}
					catch { }
				return null;
			};

			bool isNullable = false;
			var nullableType = Nullable.GetUnderlyingType(type);
			if (nullableType != null)
			{
				type = nullableType;
				isNullable = true;
			}
			StringBuilder res = new StringBuilder();
			if (type.IsValueType || type == typeof(string) || isNullable)
				return res.ToString();

			string nextLinePrefixWithOffset = newLinePrefix + "    ";
			// A type with two or more generic arguments, such as a dictionary, produces empty
			// output. The element shape is rendered without a property path, so it has no values,
			// and a multi-line element goes on its own indented lines.
			if (type.GetInterface("IEnumerable") != null)
			{
				var genericArguments = type.GetGenericArguments();
				if (genericArguments.Length <= 1)
				{
					var singleGenericItemType = genericArguments.SingleOrDefault() ?? type.GetElementType();
					if (singleGenericItemType != null)
					{
						res.Append("[");
						var itemPrintedValue = PrintTypeAsJson(propertyBag, null, singleGenericItemType, nextLinePrefixWithOffset);
						if (itemPrintedValue.IndexOf(Environment.NewLine, StringComparison.InvariantCulture) != -1)
						{
							res.AppendLine();
							res.Append(nextLinePrefixWithOffset);
							res.Append(itemPrintedValue);
							res.AppendLine();
							res.Append(newLinePrefix);
						}
						else
							res.Append(itemPrintedValue);
						res.Append("]");
					}
				}
				return res.ToString();
			}
			res.Append("{").AppendLine();
			IList<PropertyInfo> props = ReflectionUtils.GetOrderedProperties(type);
			for (int i = 0; i < props.Count; i++)
			{
				bool lastProperty = i == props.Count - 1;
				PropertyInfo pInfo = props[i];
				string name = pInfo.Name;
				// Hidden names are skipped only at the top level, since only PrintJson sets
				// validateFirstLevelParameters.
				if (validateFirstLevelParameters && hiddenFromJsonParameters.Contains(name))
					continue;
				var localPropertyPath = String.IsNullOrEmpty(propertyPath) ? name : propertyPath + "." + name;
				if (addDescriptionComments)
				{
					string description = null;
					// Description precedence: the registered command-line description (top level
					// only), then DescriptionAttribute, then ToolParameterAttribute, then the
					// reserved reference's override or its reserved default.
					if (validateFirstLevelParameters && registeredParameters.TryGetValue(name, out ToolParameter param))
						description = param.Description;
					if (description == null)
					{
						description = pInfo.GetCustomAttribute<DescriptionAttribute>()?.Description;
						if (description == null)
							description = pInfo.GetCustomAttribute<ToolParameterAttribute>()?.Description;
						if (description == null)
						{
							var reservedAtts = pInfo.GetCustomAttribute<ToolReservedParameterReferenceAttribute>();
							if (reservedAtts != null)
							{
								description = reservedAtts.OverridenDescription ?? GetReservedParameterDetails(reservedAtts.ReservedParameter).Description;
							}
						}
					}
					if (description != null)
					{
						res.Append(nextLinePrefixWithOffset).Append("// ").Append(description).AppendLine();
					}
				}
				res.Append(nextLinePrefixWithOffset).Append("\"").Append(name).Append("\": ");
				string sampleValue = printSampleValue(pInfo, localPropertyPath);
				if (!string.IsNullOrEmpty(sampleValue))
					res.Append(sampleValue);
				else
					res.Append(PrintTypeAsJson(propertyBag, localPropertyPath, pInfo.PropertyType, nextLinePrefixWithOffset, addDescriptionComments: false));
				// The comma is written before the "default:" comment so the comment trails the
				// whole JSON line.
				if (!lastProperty)
					res.Append(",");
				string currentValueString = printValue(localPropertyPath);
				if (!(string.IsNullOrEmpty(currentValueString)))
					res.Append(" // default: ").Append(currentValueString);
				res.AppendLine();
			}
			res.Append(newLinePrefix).Append("}");
			return res.ToString();
		}
	}
}
