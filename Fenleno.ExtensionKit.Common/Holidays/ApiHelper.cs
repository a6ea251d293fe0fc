using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using MFilesAPI;
using Newtonsoft.Json;

namespace Fenleno.ExtensionKit.Common.Holidays
{
    /// <summary>
    /// Reads a country's public holidays for a year from the holiday web service (JSON: a Response
    /// with its Holidays), keyed by the sanitized holiday name. The service's address is a setting
    /// (environment variable FENLENO_HOLIDAY_API_URL); answers are kept per country and year.
    /// </summary>
    public static class ApiHelper
    {
        private static readonly HttpClient Client = new HttpClient();
        private static readonly ConcurrentDictionary<string, Dictionary<string, DateTime>> Cache = new ConcurrentDictionary<string, Dictionary<string, DateTime>>();

        public static string Endpoint { get; set; } = Environment.GetEnvironmentVariable("FENLENO_HOLIDAY_API_URL");

        public static Dictionary<string, DateTime> GetHolidays(Vault vault, string country, int year)
        {
            return Cache.GetOrAdd($"{country}/{year}", _ =>
            {
                var result = new Dictionary<string, DateTime>();
                if (string.IsNullOrEmpty(Endpoint))
                    return result;
                var json = Client.GetStringAsync($"{Endpoint}?country={Uri.EscapeDataString(country)}&year={year}").GetAwaiter().GetResult();
                foreach (var holiday in JsonConvert.DeserializeObject<Response>(json)?.Holidays ?? new List<HolidayResponse>())
                {
                    var name = holiday.GetNameSanitized();
                    if (name != null && !result.ContainsKey(name))
                        result[name] = holiday.Date;
                }
                return result;
            });
        }
    }
}
