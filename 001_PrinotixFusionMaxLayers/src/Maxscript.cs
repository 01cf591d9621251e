using ManagedServices;
using System;

namespace Prinotix.Fusion.MaxLayers
{
    /// <summary>
    /// Handle communication with Scripting interface
    /// </summary>
    public static class Maxscript
    {
        #region (" Maxscript query/commands ")

        /// <summary>
        /// Execute float query and return value as value type
        /// </summary>
        /// <param name="aCommand">Command to execute</param>
        /// <returns>Value type</returns>
        public static ValueType ExecuteFloatMaxscriptQuery(string aCommand)
        {
            // The result comes back boxed as ValueType, so callers unbox or convert it to the
            // numeric type they expect.
            return MaxscriptSDK.ExecuteFloatMaxscriptQuery(aCommand);
        }

        /// <summary>
        /// Execute a maxscript command
        /// </summary>
        /// <param name="aCommand">Command to execute </param>
        public static void ExecuteMaxscriptCommand(string aCommand) => MaxscriptSDK.ExecuteMaxscriptCommand(aCommand);

        /// <summary>
        /// Execute a string query and get a string as return value
        /// </summary>
        /// <param name="aCommand">Command to execute</param>
        /// <returns>The value in a string format</returns>
        public static string ExecuteStringMaxscriptQuery(string aCommand)
        {
            // The command runs in the host's scripting engine and its result is handed back
            // unchanged, with no conversion here.
            return MaxscriptSDK.ExecuteStringMaxscriptQuery(aCommand);
        }

        /// <summary>
        /// Execute a Int query and get an integer value
        /// </summary>
        /// <param name="aCommand">Command to execute</param>
        /// <returns>An INT value</returns>
        public static int ExecuteIntMaxscriptQuery(string aCommand)
        {
            // The int comes straight from the SDK call, so any conversion of a non-integer script
            // result is left to MaxscriptSDK.
            return MaxscriptSDK.ExecuteIntMaxscriptQuery(aCommand);
        }

        /// <summary>
        /// Execute a Bool query and return a boolean value
        /// </summary>
        /// <param name="aCommand">Command to execute</param>
        /// <returns>A bool expression including TRUE/FALSE and 1/0</returns>
        public static bool ExecuteBooleanMaxscriptQuery(string aCommand)
        {
            // Per the summary above, both TRUE/FALSE and 1/0 results from the script count as a
            // boolean answer.
            return MaxscriptSDK.ExecuteBooleanMaxscriptQuery(aCommand);
        }

        #endregion (" Maxscript query/commands ")
    }
}
