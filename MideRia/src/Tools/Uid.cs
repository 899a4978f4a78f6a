using System;

namespace MideRia.Tools
{
    /// <summary>
    /// Ids this PC registers under with the relays.
    /// </summary>
    public static class Uid
    {
        /// <summary>
        /// A new random id, 32 lowercase hex digits.
        /// </summary>
        public static string GenerateUid()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
