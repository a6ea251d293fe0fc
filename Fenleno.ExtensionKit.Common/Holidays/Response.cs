/*
 * Top-level holiday reply with a status code, request counts and the holiday list.
 */
using System.Collections.Generic;

namespace Fenleno.ExtensionKit.Common.Holidays
{
    public class Response
    {
        public int Status { get; set; }
        public ServiceResponse Requests { get; set; }
        public IEnumerable<HolidayResponse> Holidays { get; set; }
    }
}
