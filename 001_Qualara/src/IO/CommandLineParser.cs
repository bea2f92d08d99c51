using Qualara.Common;
using Qualara.Exceptions;
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Qualara.Db;

namespace Qualara.IO
{
	/// <summary>
	/// Parses command-line options, switches and parameters.
	/// </summary>
	public class CommandLineParser
	{
		public string Description { get { return description; } }

		protected class Parameter {
			private string name;
			protected object value;
			protected Type valueType;
			private string description;

			public Parameter( string name, Type type, string description )
			{
				this.valueType = type;
				this.value = null;
				this.name = name;
				this.description = description;
			}

			public virtual void Reset()
			{
				this.value = null;
			}

			public Object Value {
				get { return value; }
				set { this.value = value; }
			}

			public string Name {
				get { return name; }
			}

			public Type ValueType {
				get { return valueType; }
			}

			public string Description {
				get { return description; }
			}

			/// <summary>
			/// Static conversion of one token for the supported types. Nullable types accept an
			/// empty string as null. Any other type throws instead of returning false.
			/// </summary>
			public static bool ParseValue( string s, Type valueType, out object value )
			{
				value = null;

				if ( valueType == typeof( int ) ) {
					if ( Int32.TryParse( s, out var x ) ) {
						value = x;
						return true;
					}
					return false;
				}

				if ( valueType == typeof( double ) ) {
					if ( Double.TryParse( s, out var x ) ) {
						value = x;
						return true;
					}
					return false;
				}

				if ( valueType == typeof( string ) ) {
					// Only surrounding double quotes are removed; inner ones stay.
					value = s.Trim( '"' );
					return true;
				}

				if ( valueType == typeof( bool? ) ) {
					if ( string.IsNullOrEmpty( s ) )
						value = null;
					else switch ( s.ToLower() ) {
							case "any":
							case "null":
								value = null;
								break;
							case "true":
							case "yes":
							case "t":
							case "y":
							case "1":
								value = true;
								break;
							case "false":
							case "no":
							case "f":
							case "n":
							case "0":
								value = false;
								break;
							default:
								return false;
						}
					return true;
				}

				if ( valueType == typeof( int? ) ) {
					if ( String.IsNullOrEmpty( s ) ) {
						value = null;
					} else {
						if ( Int32.TryParse( s, out var x ) ) {
							value = x;
							return true;
						}
						return false;
					}
					return true;
				}

				if ( valueType == typeof( bool ) ) {
					// Any non-empty text is passed to ParseBoolean, so this branch never reports a
					// format error.
					value = String.IsNullOrEmpty( s ) ? false : QualaraUtil.ParseBoolean( s );
					return true;
				}

				if ( valueType == typeof( NumId ) ) {
					if ( NumId.TryParse( s, out NumId val ) ) {
						value = val;
						return true;
					}
					return false;
				}

				if ( valueType == typeof( NumId? ) ) {
					if ( String.IsNullOrEmpty( s ) ) {
						value = null;
					} else {
						if ( NumId.TryParse( s, out NumId val ) ) {
							value = val;
							return true;
						}
						return false;
					}
					return true;
				}


				throw new QualaraException( "Unknown type: " + valueType.ToString() );
			}

			public virtual bool ParseValue( string s )
			{
				if ( ParseValue(s, valueType, out var obj)) {
					value = obj;
					return true;
				}
				return false;
			}

			/// <summary>
			/// Renders this parameter into its final form.
			/// This implementation returns the value itself.
			/// </summary>
			/// <returns>Value.ToString() unless Value is null, in which case null is returned.</returns>
			public virtual string Render()
			{
				if ( value != null ) {
					return value.ToString();
				}
				return null;
			}

			public virtual string RenderSample()
			{
				return Name;
			}
		}

		protected class ListParameter : Parameter {
			public ListParameter( string name, Type type, string description )
					: base( name, type, description )
			{
				value = new List<object>();
			}

			public override bool ParseValue( string s )
			{
				if ( ParseValue( s, valueType, out var obj ) ) {
					IList list;
					// value is null after Reset, so the list is rebuilt on the first value of each
					// Parse.
					if ( value == null ) {
						list = new List<object>();
						value = list;
					} else
						list = (IList)value;
					list.Add( obj );
					return true;
				}
				return false;
			}

			public override string Render()
			{
				var list = value as IList;
				if ( list == null )
					return null;
				var sb = new StringBuilder();
				foreach ( var item in list ) {
					if ( sb.Length > 0 )
						sb.Append( ' ' );
					sb.Append( item );
				}
				return sb.ToString();
			}

			public override string RenderSample()
			{
				return string.Format("{0}1 {0}2 ...", Name);
			}
		}

		protected class Option : Parameter {
			private bool isOptional;
			private object defaultValue;
			protected bool isPresent;

			public Option( string name, Type type, string description, bool optional, object defaultValue )
				: base( name, type, description )
			{
				this.isOptional = optional;
				this.defaultValue = defaultValue;
				// The default is also the starting value, so a missing optional option reads as
				// its default.
				this.Value = defaultValue;
				isPresent = false;
			}

			public override void Reset()
			{
				this.Value = DefaultValue;
				this.isPresent = false;
			}

			public virtual bool IsOptional {
				get	{ return isOptional; }
				set	{ isOptional = value; }
			}

			public virtual object DefaultValue {
				get { return defaultValue; }
				set { defaultValue = value; }
			}

			public override bool ParseValue( string s )
			{
				// An empty value fails only for a required option. isPresent is then false, and
				// Parse reports a missing value.
				if ( !isOptional && string.IsNullOrEmpty( s ) ) {
					isPresent = false;
					return false;
				}
				if ( base.ParseValue( s ) ) {
					isPresent = true;
					return true;
				}
				return false;
			}

			public virtual bool IsPresent {
				get { return isPresent; }
			}

			public override string Render()
			{
				return String.Format( "-{0}={1}", Name, Value );
			}

			public override string RenderSample()
			{
				var sb = new StringBuilder();
				sb.Append( "-" );
				sb.Append( Name );
				sb.Append( '=' );
				sb.Append( Name.ToLower() );
				return sb.ToString();
			}
		}

		protected class Switch : Option {
			public Switch( string name, string description )
					: base( name, typeof( bool ), description, true, false )
			{
			}

			/// <summary>
			/// Any text after the name is ignored; naming the switch turns it on.
			/// </summary>
			public override bool ParseValue( string s )
			{
				Value = true;
				isPresent = true;
				return true;
			}

			public override bool IsOptional {
				get { return base.IsOptional; }
				set {
					if ( !value ) {
						throw new QualaraException( "Switches must be optional" );
					}
					base.IsOptional = value;
				}
			}

			public override string Render()
			{
				// A false switch renders as an empty string, which RenderCommandLine then leaves
				// out.
				return (bool) Value ? "-" + Name : "";
			}

			public override string RenderSample()
			{
				return "-" + Name;
			}
		}

		private class LengthComparer : IComparer {
			public int Compare( object x, object y )
			{
				// Nulls sort last; otherwise longer strings sort first.
				if ( x == null )
					return 1;
				if ( y == null )
					return -1;
				return y.ToString().Length - x.ToString().Length;
			}
		}
		private static readonly LengthComparer LENGTH_COMPARER = new LengthComparer();

		public const string OPTION_PREFIX = "-";
		public const char VALUE_SEPARATOR = '=';
		private Regex rxOption;
		private string[] optionPrefixes;
		protected IDictionary<string, Option> options;
		private IList<string> optionKeys;
		private IList<Parameter> parameters;
		private string description;
		private int minArgs, maxArgs;
		private int usageLineLength;
		private bool varArgs;
		private static readonly string appName;
		private static readonly string appVersion;
		private static readonly string appCopyright;

		static CommandLineParser()
		{
			// Runs once per process. It needs a managed entry assembly, which is null when the
			// host is unmanaged.
			var versionInfo = FileVersionInfo.GetVersionInfo( Assembly.GetEntryAssembly().Location );
			appName = versionInfo.ProductName;
			appVersion = versionInfo.ProductVersion;
			appCopyright = versionInfo.LegalCopyright;
		}

		/// <summary>
		/// Gets and sets the individual lengths of the usage lines.
		/// </summary>
		public int UsageLineLength {
			get { return usageLineLength; }
			set { usageLineLength = value; }
		}

		/// <summary>
		/// Gets or sets whether to print a newline character between list entries when
		/// option usage is printed to the console.
		/// This value defaults to false.
		/// </summary>
		public bool NewlinesInUsageList { get; set; }

		/// <summary>
		/// Gets or sets the option prefixes for this CommandLineParser.
		/// </summary>
		/// <exception cref="QualaraException">If the value of this property is set to an empty
		/// collection</exception>
		public string[] OptionPrefixes {
			get { return optionPrefixes; }
			set {
				if ( value.Length == 0 )
					throw new QualaraException( "Option prefixes may not be empty" );
				// A copy is sorted, so the caller's array is left unchanged.
				optionPrefixes = new string[ value.Length ];
				Array.Copy( value, optionPrefixes, value.Length );
				// Longest prefix first, so the regex alternation tries "--" before "-". Otherwise
				// "--name" would match "-" and give the option name "-name".
				Array.Sort( optionPrefixes, LENGTH_COMPARER );	// sort by length descending
				// Group 2 is the option name, which runs up to the first '='. Group 3 is the value
				// after any run of '='. Example: "--out==x.txt" gives name "out" and value
				// "x.txt". With no '=' the value is empty. Prefixes are not regex-escaped.
				rxOption = new Regex( "^(" + String.Join( "|", optionPrefixes ) + ")([^=]+)=*(.*)",
					RegexOptions.Compiled );
			}
		}

		/// <summary>
		/// Remove an option from the CommandLineParser.
		/// </summary>
		/// <param name="key">The option key.</param>
		/// <returns>True if the key was present, else false.</returns>
		public bool RemoveOption( string key )
		{
			if ( !options.Remove( key ) )
				return false;
			optionKeys.Remove( key );
			maxArgs--;
			return true;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="description">The application description.</param>
		/// <param name="optionPrefixes">The valid option-prefixes; they are matched longest first.</param>
		/// <exception cref="QualaraException">If the given option-prefixes array is empty.</exception>
		public CommandLineParser( string description, string[] optionPrefixes )
		{
			this.description = description;
			options = new Dictionary<string, Option>();
			optionKeys = new List<string>();
			parameters = new List<Parameter>();
			minArgs = maxArgs = 0;
			usageLineLength = 75;
			// Goes through the property setter, so the prefixes are sorted and the regex is built.
			OptionPrefixes = optionPrefixes;
			varArgs = false;
		}

		/// <summary>
		/// Constructor that sets the option-prefix automagically.
		/// </summary>
		/// <param name="description">The application description.</param>
		/// <exception cref="QualaraException">If the given option-prefixes array is empty.</exception>
		public CommandLineParser( string description )
			: this( description, FindDefaultOptionPrefixes() )
		{
		}

		/// <summary>
		/// The "/" prefix is only used where the directory separator is not '/'. On Unix it would
		/// clash with absolute paths given as parameters.
		/// </summary>
		private static readonly string[] WIN_OPTION_PREFIXES = new [] { OPTION_PREFIX, OPTION_PREFIX + OPTION_PREFIX, "/" };
		private static readonly string[] UNIX_OPTION_PREFIXES = new [] { OPTION_PREFIX, OPTION_PREFIX + OPTION_PREFIX };

		/// <summary>
		/// Find the default prefix type from the default directory-separator-character.
		/// </summary>
		/// <returns>The valid default prefixes</returns>
		private static string[] FindDefaultOptionPrefixes()
		{
			return Path.DirectorySeparatorChar == '/' ? UNIX_OPTION_PREFIXES : WIN_OPTION_PREFIXES;
		}

		private void AddOption( Option opt )
		{
			// Names are compared case-sensitively, matching how Parse looks them up.
			if ( options.TryGetValue( opt.Name, out var existing ) ) {
				throw new QualaraException( "Option " + existing.Name + " already exists");
			}
			options[opt.Name] = opt;
			optionKeys.Add( opt.Name );
			// Each option raises maxArgs, so the argument-count check in Parse allows one argument
			// per option and per parameter.
			maxArgs++;
		}

		/// <summary>
		/// Add an option.
		/// </summary>
		/// <param name="name">The name of the option.</param>
		/// <exception cref="QualaraException">If an option already exists with the given name.</exception>
		public void AddOption( string name, Type type, string descr, object defaultValue )
		{
			AddOption( new Option( name, type, descr, true, defaultValue ) );
		}

		public void AddOption( string name, Type type, string descr )
		{
			AddOption( name, type, descr, null );
		}

		public void AddOption( string name, string descr )
		{
			AddOption( name, typeof( string ), descr );
		}

		public void AddSwitch( string name, string descr )
		{
			AddOption( new Switch( name, descr) );
		}

		/// <summary>
		/// Set whether the value of the named option is required or not.
		/// </summary>
		/// <param name="name">The name of the option.</param>
		/// <param name="isRequired">Whether the option is required.</param>
		public void SetOptionRequired( string name, bool isRequired )
		{
			// Throws KeyNotFoundException for an unknown name. For a Switch, passing true throws,
			// because switches must stay optional.
			options[ name ].IsOptional = !isRequired;
		}

		/// <summary>
		/// Specify a required argument.
		/// Note that if a list parameter is added with AddParameterList(), then no more
		/// parameters may be added.
		/// </summary>
		/// <param name="name">The name of the parameter.</param>
		/// <returns>The index of the parameter</returns>
		/// <exception cref="QualaraException">If, prior to this call, AddParameterList() has been
		/// called to specify a variable number of arguments.</exception>
		/// <see cref="AddParameterList"/>
		public int AddParameter( string name, Type type, string descr )
		{
			// The list parameter must be the last one, since it takes every remaining positional
			// value.
			if ( varArgs ) {
				throw new QualaraException( "A parameter list has been added; no more parameters can be created" );
			}
			parameters.Add( new Parameter( name, type, descr ) );
			minArgs++;
			maxArgs++;
			return parameters.Count - 1;
		}

		/// <summary>
		/// Specify the last, variable-length argument to a command line.
		/// </summary>
		/// <param name="name">The name of the parameter.</param>
		/// <returns>The index of the parameter</returns>
		public int AddParameterList( string name, Type valueType, string descr )
		{
			// Counts as one required argument. Parse accepts any count above maxArgs once varArgs
			// is set.
			parameters.Add( new ListParameter( name, valueType, descr ) );
			minArgs++;
			maxArgs++;
			varArgs = true;
			return parameters.Count - 1;
		}

		public int AddParameter( string name, string descr )
		{
			return AddParameter( name, typeof( string ), descr );
		}


		public void PrintHeader()
		{
			Console.WriteLine();
			QualaraUtil.PrintProgramHeader( "", "", null );
			PrintApplicationCopyright();
			Console.WriteLine();
			Console.WriteLine();
		}

		/// <summary>
		/// Prints my application's name and version
		/// </summary>
		public static void PrintApplicationHeader()
		{
			Console.WriteLine( "{0} version {1}", appName, appVersion );
		}

		public static void PrintApplicationCopyright()
		{
			Console.WriteLine(appCopyright);
		}

		public void PrintUsage()
		{
			PrintHeader();
			if ( (Description != null) && ( Description.Length > 0 ) ) {
				Console.WriteLine( Description );
				if ( !Description.EndsWith( "\n" ) )
					Console.WriteLine();
			}
			Console.Write( "Usage: " );

			var optMax = 0;
			Console.Write( QualaraUtil.GetExeName() );

			foreach ( string key in optionKeys ) {
				var opt = options[ key ];
				Console.Write( " " );
				Console.Write( opt.RenderSample() );
				if ( opt.Name.Length > optMax )
					optMax = opt.Name.Length;
			}
			foreach ( var param in parameters ) {
				Console.Write( " " );
				Console.Write( param.RenderSample() );
				if ( param.Name.Length > optMax )
					optMax = param.Name.Length;
			}

			Console.WriteLine();
			if ( NewlinesInUsageList ) {
				Console.WriteLine();
			}

			/*
			**	OPTIONAL ARGUMENTS
			*/

			int extraMargin = optMax + 6 + OPTION_PREFIX.Length;
			// Width of the wrapped description after the name column, never below 10. Example:
			// optMax 8 and the default length 75 give margin 15 and width 60.
			int width = Math.Max( 10, usageLineLength - extraMargin );

			// Optional Parameters usage
			if ( optionKeys.Count > 0 ) {
				Console.WriteLine( "Options (* Required):" );
				if ( NewlinesInUsageList ) {
					Console.WriteLine();
				}
				// Left-pads the name to optMax and adds '*' for required options, so the
				// descriptions line up.
				var optStr = "-{0, -" + optMax + "}{1} : {2}";
				foreach ( string key in optionKeys ) {
					var opt = options[ key ];
					// Indents by writing spaces, which also works when output is redirected.
					Console.Write( "  " );
					Console.WriteLine( optStr,
						opt.Name, opt.IsOptional ? " " : "*",
						QualaraUtil.WordWrap( opt.Description, width, extraMargin, false ).Trim() );
					if ( NewlinesInUsageList ) {
						Console.WriteLine();
					}
				}
				Console.WriteLine();
			}

			/*
			**	REQUIRED ARGUMENTS
			*/

			// Parameters usage
			if ( parameters.Count > 0 ) {
				extraMargin = optMax + 5 + OPTION_PREFIX.Length;
				width = Math.Max( 10, usageLineLength - extraMargin );

				// Parameters usage
				Console.WriteLine( "Parameters (all parameters are required):" );
				var optStr = "{0, -" + ( optMax + OPTION_PREFIX.Length ) + "} : {1}";
				foreach ( var param in parameters ) {
					Console.WriteLine( optStr
						, param.Name, QualaraUtil.WordWrap( param.Description, width, extraMargin, false ).Trim() );
					if ( NewlinesInUsageList ) {
						Console.WriteLine();
					}
				}
			}
		}

		private void PrintUsage( string err )
		{
			PrintUsage();
			Console.WriteLine();
			QualaraUtil.PrintError( "ERROR: " + err + "\n" );
		}

		private void Reset()
		{
			foreach ( var opt in options.Values ) {
				opt.Reset();
			}
			foreach ( var param in parameters ) {
				param.Reset();
			}
		}

		/// <summary>
		/// Using the parameters that were set up through the various Add methods,
		/// parse the given options and arguments.
		/// </summary>
		/// <param name="args">Arguments to parse.</param>
		/// <returns>True if the given are valid according to the set up parameters.</returns>
		public virtual bool Parse( string[] args )
		{
			Reset();

			// Empty args always shows usage, even when nothing is required.
			if ( ( args.Length == 0 ) || ( args.Length < minArgs ) || ( ( args.Length > maxArgs ) && !varArgs ) ) {
				PrintUsage();
				return false;
			}

			// pi is the index of the next positional parameter. With varArgs it stops at the list
			// parameter, so every later positional value is added to that list.
			int pi = 0;
			foreach ( string arg in args ) {
				Match m = rxOption.Match( arg );
				if ( m.Success ) {
					string optionName = m.Groups[ 2 ].Value;
					
					if ( options.TryGetValue( optionName, out var opt ) ) {
						string val = m.Groups[ 3 ].Value;
						if ( ! opt.ParseValue( val ) ) {
							if ( opt.IsPresent ) {
								PrintUsage( "The value for the command-line option \"" + optionName + "\" is not in the correct format: \"" + val + "\"" );
							} else {
								PrintUsage( "No value was supplied for the required command-line option \"" + optionName + "\"" );
							}
							// The usage text is printed a second time, after the error.
							PrintUsage();
							return false;
						}
					}
					else {
						PrintUsage(
							"Unknown command-line option \"" + optionName + "\"" );
						return false;
					}
				}
				else {
					// When varArgs is set, pi never passes the last index, so indexing stays in
					// range.
					if ( pi >= parameters.Count && !varArgs ) {
						PrintUsage(
							"Too many parameters (expected " + parameters.Count + ")" );
						return false;
					}
					var param = parameters[ pi ];
					if ( ! param.ParseValue( arg ) ) {
						PrintUsage( "The value for the command-line parameter \"" + param.Name + "\" is not in the correct format: \"" + arg + "\"" );
						return false;
					}
					if ( !varArgs || pi < parameters.Count - 1 )
						pi++;
				}
			}
			// Adds one for the list parameter, which pi never moves past. Without this, a parser
			// with only a list would always report too few parameters. The list may end up empty.
			if ( varArgs )
				pi++;
			// Options take part in the argument count, so this catches the case where options made
			// up the count but parameters are missing.
			if ( pi < parameters.Count ) {
				PrintUsage( "Not enough command-line parameters: expected " + parameters.Count + " but got " + pi );
				return false;
			}
			foreach ( var opt in options.Values ) {
				// A required option that was never given on the command line fails here, even when
				// it has a default value.
				if ( !opt.IsOptional ) {
					if ( !opt.IsPresent ) {
						PrintUsage( "Required command-line option \"" + opt.Name + "\" not found" );
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Indexer for options.
		/// </summary>
		/// <param name="name">Name of option to get.</param>
		/// <returns>Value of the option.</returns>
		public object this[ string name ] {
			get {
				if ( options.TryGetValue( name, out var o ) ) 
					return o.Value;
				// Falls back to parameters and throws if no option or parameter has that name.
				return GetParameterValue( name );
			}
		}

		public object GetOptionValue( string name )
		{
			if ( options.TryGetValue( name, out var opt ) )
				return opt.Value;
			throw new QualaraException( "Option " + name + " is undefined" );
		}

		/// <summary>
		/// Indexer for parameters.
		/// </summary>
		/// <param name="index">The index of the parameter.</param>
		/// <returns>The value of the parameter.</returns>
		public object this[ int index ] {
			get { return GetParameterValue( index ); }
		}

		/// <summary>
		/// Gets the value of the parameter stored at the given index.
		/// </summary>
		/// <param name="index">The index of the parameter.</param>
		/// <returns>The value of the parameter.</returns>
		public object GetParameterValue( int index )
		{
			return parameters[ index ].Value;
		}

		/// <summary>
		/// Gets the value of the parameter determined by the given index.
		/// </summary>
		/// <param name="index">The index of the parameter.</param>
		/// <returns>The value of the parameter.</returns>
		/// <exception cref="QualaraException">If the parameter was not defined to be of type System.Int32.</exception>
		public int GetParameterInt( int index )
		{
			var t = parameters[ index ].ValueType;
			if ( t == typeof( Int32 ) ) {
				return (Int32) parameters[ index ].Value;
			}
			throw new QualaraException( "Parameter " + index + " is not supposed to be an integer" );
		}

		/// <summary>
		/// Gets the value of the parameter determined by the given name.
		/// </summary>
		/// <param name="name">The name of the parameter.</param>
		/// <returns>The value of the parameter.</returns>
		/// <exception cref="QualaraException">If the parameter was not defined to be of type System.Int32.</exception>
		public int GetParameterInt( string name )
		{
			foreach ( var param in parameters )
				if ( param.Name == name ) {
					var t = param.ValueType;
					if ( t == typeof( Int32 ) ) {
						return (Int32) param.Value;
					}
					throw new QualaraException( "Parameter " + name + " is not supposed to be an integer" );
				}
			throw new QualaraException( "Parameter " + name + " is undefined" );
		}

		/// <summary>
		/// Gets the value of the parameter determined by the given name.
		/// </summary>
		/// <param name="name">The name of the parameter.</param>
		/// <returns>The value of the parameter.</returns>
		public object GetParameterValue( string name )
		{
			foreach ( var param in parameters ) {
				if ( param.Name.Equals( name ) ) {
					return param.Value;
				}
			}
			throw new QualaraException( "Parameter " + name + " is undefined" );
		}

		public string GetString( string name )
		{
			var o = this[ name ];
			return o?.ToString();
		}

		/// <summary>
		/// Get the NumId value of the given parameter or optional argument name.
		/// </summary>
		/// <param name="name">The name of the parameter or optional argument.</param>
		/// <returns>The NumId value of the given parameter or optional argument name, or NumId.INVALID_ID.</returns>
		public NumId GetNumId( string name )
		{
			var o = this[ name ];
			// Missing or null values give INVALID_ID. Otherwise the value's text is parsed again
			// through the NumId constructor.
			return o == null ? NumId.INVALID_ID : new NumId( o.ToString() );
		}

		public TextWriter CreateLogFile( string name )
		{
			var path = GetString( name );
			return path == null ? null : QualaraUtil.CreateLogFile( new FileInfo( path ) );
		}

		public DirectoryInfo CreateDirectory( string name )
		{
			var path = GetString( name );
			if ( path == null )
				return null;
			var di = new DirectoryInfo( path );
			// Creates the directory, including any missing parents, when the path does not exist.
			if ( ! di.Exists ) {
				di.Create();
			}
			return di;
		}

		public string RenderCommandLine( string exeName, bool showDefaults )
		{
			var cmdLine = new StringBuilder();
			cmdLine.Append( exeName );

			foreach ( var param in parameters ) {
				var val = param.Value;
				if ( val == null )
					throw new QualaraException( "No value supplied for parameter " + param.Name );
				cmdLine.Append( " " );
				cmdLine.Append( param.Render() );
			}

			// Options are rendered in dictionary order, not the order they were added. Defaults
			// are left out unless showDefaults is set.
			foreach ( var opt in options.Values ) {
				var val = opt.Value;
				if ( val == null && ! opt.IsOptional ) {
					throw new QualaraException( "No value supplied for required option " + opt.Name );
				}
				if ( showDefaults || !object.Equals( val, opt.DefaultValue ) ) {
					string s = opt.Render();
					if ( s != null && s.Length > 0 ) {
						cmdLine.Append( " " );
						cmdLine.Append( opt.Render() );
					}
				}
			}

			return cmdLine.ToString();
		}

		public string RenderCommandLine()
		{
			return RenderCommandLine( QualaraUtil.GetExeName(), false );
		}


	}
}
