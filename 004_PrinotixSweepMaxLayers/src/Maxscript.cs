/*
 * Wraps the MaxscriptSDK calls that run a MAXScript string, each passing ScriptSource.NonEmbedded,
 * so callers choose a method by the result they expect: none, float, string, int or boolean.
 */
using ManagedServices;
using System;

namespace Prinotix.Sweep.MaxLayers
{
    public class Maxscript
	{
		/// <summary>
		/// The float result comes back boxed as ValueType, so callers must unbox it.
		/// </summary>
		public static ValueType ExecuteFloatMaxscriptQuery(string aCommand)
		{
			return MaxscriptSDK.ExecuteFloatMaxscriptQuery(aCommand, MaxscriptSDK.ScriptSource.NonEmbedded);
		}

		public static void ExecuteMaxscriptCommand(String aCommand)
		{
			MaxscriptSDK.ExecuteMaxscriptCommand(aCommand, MaxscriptSDK.ScriptSource.NonEmbedded);
		}

		public static String ExecuteStringMaxscriptQuery(String aCommand)
		{
			return MaxscriptSDK.ExecuteStringMaxscriptQuery(aCommand, MaxscriptSDK.ScriptSource.NonEmbedded);
		}

		public static Int32 ExecuteIntMaxscriptQuery(String aCommand)
		{
			return MaxscriptSDK.ExecuteIntMaxscriptQuery(aCommand, MaxscriptSDK.ScriptSource.NonEmbedded);
		}

		public static Boolean ExecuteBooleanMaxscriptQuery(String aCommand)
		{
			return MaxscriptSDK.ExecuteBooleanMaxscriptQuery(aCommand, MaxscriptSDK.ScriptSource.NonEmbedded);
		}
 }
}
