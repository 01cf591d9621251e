using System.Text;

namespace Prinotix.Sweep
{
    public static class StringBuilderExtensions
    {
        /// <summary>
        /// Clears the value of this instance and releases all of the memory allocated for this value.
        /// </summary>
        public static void Clear(this StringBuilder value)
        {
            value.Length = 0;
            // Length is zeroed first because Capacity cannot be set below Length.
            value.Capacity = 0;
        }
    }
}
