/*
 * Shared defaults: RegexTimeout is a fixed two-second TimeSpan.
 */
using System;

namespace Fenleno.VAF.Helpers.Constants
{
    public static class Defaults
    {
        public static readonly TimeSpan RegexTimeout = TimeSpan.FromSeconds(2);
    }
}
