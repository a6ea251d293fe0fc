/*
 * Holds Available and Used counts and a Resets time for Response.Requests.
 */
using System;

namespace Fenleno.ExtensionKit.Common.Holidays
{
    public class ServiceResponse
    {
        public int Available { get; set; }
        public int Used { get; set; }
        public DateTime Resets { get; set; }
    }
}
