using System.Data.Common;
using System.Globalization;
using System.Text.RegularExpressions;

namespace PmsAdvanceOnline.Persistence.Services;

/// <summary>
/// Customer helpers of the activity and purchase frequency reports.
/// </summary>
public partial class SalesDataService
{
    private static readonly string[] TextDateFormats =
    [
        "yyyy-MM-dd HH:mm:ss.FFFFFFF",
        "yyyy-MM-ddTHH:mm:ss.FFFFFFF",
        "yyyy-MM-dd",
        "dd/MM/yyyy HH:mm:ss",
        "dd/MM/yyyy hh:mm:ss tt",
        "dd/MM/yyyy HH:mm",
        "dd/MM/yyyy hh:mm tt",
        "dd/MM/yyyy",
        "dd-MM-yyyy HH:mm:ss",
        "dd-MM-yyyy hh:mm:ss tt",
        "dd-MM-yyyy HH:mm",
        "dd-MM-yyyy hh:mm tt",
        "dd-MM-yyyy",
        "dd-MMM-yyyy HH:mm:ss",
        "dd-MMM-yyyy",
        "dd MMM yyyy",
        "yyyyMMdd"
    ];

    /// <summary>
    /// Finds the customer's aggregate by its normalized phone, then by its normalized name; with
    /// neither known it is looked up, or created, under its code key (or, for code 0, under its
    /// phone or name key). The aggregate is then registered under every key it was reached by, so
    /// one aggregate can sit under several keys. The first values seen are kept; later ones only
    /// fill blanks.
    /// </summary>
    private static CustomerActivityAggregate GetOrCreateCustomer(
        Dictionary<string, CustomerActivityAggregate> customers,
        Dictionary<string, string> customerKeysByPhone,
        Dictionary<string, string> customerKeysByName,
        int customerCode,
        string? customerName,
        string? mobile)
    {
        var normalizedPhone = NormalizePhone(mobile);
        var normalizedName = NormalizeLookup(customerName);
        var codeKey = customerCode > 0 ? $"code:{customerCode}" : null;

        string? customerKey = null;
        if (!string.IsNullOrWhiteSpace(normalizedPhone))
        {
            customerKeysByPhone.TryGetValue(normalizedPhone, out customerKey);
        }

        if (customerKey == null && !string.IsNullOrWhiteSpace(normalizedName))
        {
            customerKeysByName.TryGetValue(normalizedName, out customerKey);
        }

        customerKey ??= codeKey
            ?? (!string.IsNullOrWhiteSpace(normalizedPhone) ? $"phone:{normalizedPhone}" : $"name:{normalizedName}");

        if (!customers.TryGetValue(customerKey, out var customer))
        {
            customer = new CustomerActivityAggregate
            {
                CustomerCode = customerCode,
                CustomerName = customerName ?? string.Empty,
                Mobile = mobile ?? string.Empty
            };
            customers[customerKey] = customer;
        }

        if (customer.CustomerCode == 0 && customerCode > 0)
        {
            customer.CustomerCode = customerCode;
        }

        if (string.IsNullOrWhiteSpace(customer.CustomerName) && !string.IsNullOrWhiteSpace(customerName))
        {
            customer.CustomerName = customerName;
        }

        if (string.IsNullOrWhiteSpace(customer.Mobile) && !string.IsNullOrWhiteSpace(mobile))
        {
            customer.Mobile = mobile;
        }

        if (codeKey != null)
        {
            customers.TryAdd(codeKey, customer);
        }

        if (!string.IsNullOrWhiteSpace(normalizedPhone))
        {
            customerKeysByPhone.TryAdd(normalizedPhone, customerKey);
        }

        if (!string.IsNullOrWhiteSpace(normalizedName))
        {
            customerKeysByName.TryAdd(normalizedName, customerKey);
        }

        return customer;
    }

    /// <summary>
    /// Keeps only the digits and, of a longer number, the last ten, so a country code or a
    /// leading zero does not stop a match: "+91 98765-43210" gives "9876543210".
    /// </summary>
    private static string NormalizePhone(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }

        var digits = new string(value.Where(char.IsDigit).ToArray());
        return digits.Length > 10 ? digits[^10..] : digits;
    }

    /// <summary>
    /// Trims, collapses inner whitespace to single spaces and upper-cases, so names that differ
    /// only in case or spacing match.
    /// </summary>
    private static string NormalizeLookup(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }

        return Regex.Replace(value.Trim(), @"\s+", " ").ToUpperInvariant();
    }

    /// <summary>
    /// The column's value as trimmed text; a null value gives an empty string. Date values are
    /// written as yyyy-MM-dd HH:mm:ss so that ParseTextDate reads them back unchanged.
    /// </summary>
    private static string GetString(DbDataReader reader, string column)
    {
        var ordinal = reader.GetOrdinal(column);
        if (reader.IsDBNull(ordinal))
        {
            return string.Empty;
        }

        var value = reader.GetValue(ordinal);
        return value is DateTime dateTime
            ? dateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
            : Convert.ToString(value, CultureInfo.InvariantCulture)?.Trim() ?? string.Empty;
    }

    /// <summary>
    /// Reads a date stored as text: ISO forms, then day-first forms, then anything the invariant
    /// culture parses. Text that does not parse gives null.
    /// </summary>
    private static DateTime? ParseTextDate(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        var text = value.Trim();
        if (DateTime.TryParseExact(text, TextDateFormats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var exact))
        {
            return exact;
        }

        return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var parsed)
            ? parsed
            : null;
    }

    /// <summary>
    /// Bands a customer by the average days between order dates: up to 21 days is a short cycle,
    /// over 45 a long one (the same limits as the report's short and long cycle percentages). Zero
    /// means fewer than two order dates, so no cycle.
    /// </summary>
    private static string GetFrequencyBand(decimal averageDaysBetweenOrders)
        => averageDaysBetweenOrders switch
        {
            <= 0m => "Single Order Day",
            <= 21m => "Short Cycle (up to 21 days)",
            <= 45m => "Regular Cycle (22-45 days)",
            _ => "Long Cycle (over 45 days)"
        };

    /// <summary>
    /// One customer of the activity report, with its orders and platform account merged.
    /// </summary>
    private sealed class CustomerActivityAggregate
    {
        public int CustomerCode { get; set; }
        public string CustomerName { get; set; } = string.Empty;
        public string Mobile { get; set; } = string.Empty;
        public int OrderCount { get; set; }
        public double Quantity { get; set; }
        public double Revenue { get; set; }
        public DateTime? LastOrderDate { get; set; }
        public bool HasPlatformAccount { get; set; }
        public DateTime? PlatformDate { get; set; }
    }
}
