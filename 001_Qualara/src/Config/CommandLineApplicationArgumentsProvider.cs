/*
 * Builds the application's named arguments in two stages. It first parses the activation data of
 * the current AppDomain and then falls back to the process command line. Any exception in either
 * stage is swallowed, so callers always get a collection, which is empty when both stages fail.
 */
using System;
using System.Collections.Specialized;
using System.Runtime.Hosting;

using Qualara.Common;

namespace Qualara.Config
{
	public class CommandLineApplicationArgumentsProvider : IApplicationArgumentsProvider
	{
		public virtual NameValueCollection GetApplicationArguments()
		{
			try
			{
				ActivationArguments activationArguments = AppDomain.CurrentDomain.SetupInformation.ActivationArguments;
				if (activationArguments != null && activationArguments.ActivationData != null)
				{
					return ArgumentUtils.ParseCommandLine(true, activationArguments.ActivationData);
				}
			}
			catch
			{
			}

			// This stage also runs when activation data exists but parsing it throws.
			try
			{
				return ArgumentUtils.ParseCommandLine(true, Environment.GetCommandLineArgs());
			}
			catch
			{
			}

			return new NameValueCollection();
		}
	}
}
