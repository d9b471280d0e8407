/*
 * Turns loosely typed values read from an offline source into objects that bind cleanly as SQL
 * Server command parameters, guided by a target SQL type name or by column metadata.
 * AddColumnParameter is the entry point: it resolves one lowercase type name, passes the value
 * through NormalizeDbValue, shortens text or bytes to the metadata length with
 * TruncateValueForMetadata, and then adds the parameter. NormalizeDbValue picks a conversion from
 * the value's runtime type and the SQL type, using the integer, float, date and binary helpers and
 * the datetime and smalldatetime clamps. NormalizeKeyPart and the name helpers produce
 * culture-independent text for keys and bracketed identifiers. Apart from the class's
 * SqlDateTimeMinValue and SqlDateTimeMaxValue bounds, every method here is static and shares no
 * state.
 */
using System.Collections.Concurrent;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlTypes;
using System.Globalization;
using System.Text;
using Microsoft.Data.SqlClient;
using PmsAdvanceOnline.Api.Services;

namespace PmsAdvanceOnline.Api.Services;

public partial class OfflineDatabaseSyncService : IOfflineDatabaseSyncService
{
    /// <summary>
    /// Renders one value as text that does not depend on the current culture, so the same value
    /// always gives the same key text; null and DBNull both give the same marker.
    /// </summary>
    private static string NormalizeKeyPart(object? value)
    {
        if (value is null || value == DBNull.Value)
        {
            return "<NULL>";
        }

        // DateTime is itself IFormattable, so its arm must stay above the IFormattable arm;
        // otherwise it would get the general format and lose fractional seconds, which the "O"
        // round-trip format keeps.
        return value switch
        {
            DateTime dateTime => dateTime.ToString("O", CultureInfo.InvariantCulture),
            byte[] bytes => Convert.ToBase64String(bytes),
            IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString() ?? string.Empty
        };
    }

    /// <summary>
    /// The type is resolved once, so conversion and truncation both see the same lowercase name,
    /// and truncation runs last so it measures the final string or byte array. Non-binary
    /// parameters use AddWithValue, so their SQL type is inferred from the CLR type of the
    /// converted value.
    /// </summary>
    private static void AddColumnParameter(SqlCommand command, string parameterName, string targetSqlType, object? value, SqlColumnMetadata? metadata = null)
    {
        var effectiveSqlType = NormalizeSqlType(targetSqlType, metadata);
        var normalizedValue = NormalizeDbValue(value, effectiveSqlType, metadata);
        normalizedValue = TruncateValueForMetadata(normalizedValue, effectiveSqlType, metadata);

        if (IsBinarySqlType(effectiveSqlType))
        {
            // Binary columns are bound explicitly as VarBinary with size -1 (max), so even a
            // DBNull value carries the varbinary type instead of one inferred from the value.
            var parameter = command.Parameters.Add(parameterName, SqlDbType.VarBinary, -1);
            parameter.Value = normalizedValue;
        }
        else if (normalizedValue == DBNull.Value)
        {
            command.Parameters.AddWithValue(parameterName, DBNull.Value);
        }
        else
        {
            command.Parameters.AddWithValue(parameterName, normalizedValue);
        }
    }

    /// <summary>
    /// Branches are tried in order and the first match wins: null, binary, DateTime,
    /// DateTimeOffset, double, metadata decimal text, integer and float conversion, zero fallbacks,
    /// GUID text, other text. Anything unmatched comes back unchanged.
    /// </summary>
    private static object NormalizeDbValue(object? value, string? targetSqlType = null, SqlColumnMetadata? metadata = null)
    {
        var sqlType = NormalizeSqlType(targetSqlType, metadata);

        if (value is null || value == DBNull.Value)
        {
            return DBNull.Value;
        }

        if (IsBinarySqlType(sqlType))
        {
            return NormalizeBinaryValue(value);
        }

        // A DateTime bound to a non-date column skips this branch and goes on to the later checks,
        // where a float column turns it into an OLE Automation serial.
        if (value is DateTime dateTimeValue && IsDateTimeSqlType(sqlType))
        {
            // Only datetime and smalldatetime are clamped, because only they have narrower ranges;
            // date, datetime2 and datetimeoffset get the value unchanged.
            return ShouldClampToLegacySqlDateTime(sqlType)
                ? (string.Equals(sqlType, "smalldatetime", StringComparison.OrdinalIgnoreCase)
                    ? ClampToSqlSmallDateTimeRange(dateTimeValue)
                    : ClampToSqlDateTimeRange(dateTimeValue))
                : dateTimeValue;
        }
        else if (value is DateTimeOffset dateTimeOffsetValue)
        {
            // A datetimeoffset column keeps the value with its offset.
            if (string.Equals(sqlType, "datetimeoffset", StringComparison.OrdinalIgnoreCase))
            {
                return dateTimeOffsetValue;
            }

            // The DateTime property has Kind Unspecified, so nothing downstream converts it to
            // local or UTC time.
            var converted = dateTimeOffsetValue.DateTime;
            // For other columns the offset is dropped. Only the clock time as written is kept, so
            // 10:00+02:00 becomes 10:00.
            return ShouldClampToLegacySqlDateTime(sqlType)
                ? (string.Equals(sqlType, "smalldatetime", StringComparison.OrdinalIgnoreCase)
                    ? ClampToSqlSmallDateTimeRange(converted)
                    : ClampToSqlDateTimeRange(converted))
                : converted;
        }
        else if (value is double doubleValue)
        {
            // A double bound to a non-date column is returned here, before the integer and float
            // branches, so an int column receives the double as it is.
            if (!IsDateTimeSqlType(sqlType))
            {
                return doubleValue;
            }

            try
            {
                // The integer part counts days from the OLE Automation base date and the fraction
                // is the time of day, so a fraction of .5 means noon. Out-of-range serials throw,
                // and the catch returns the raw double.
                var convertedDateTime = DateTime.FromOADate(doubleValue);
                return ShouldClampToLegacySqlDateTime(sqlType)
                    ? (string.Equals(sqlType, "smalldatetime", StringComparison.OrdinalIgnoreCase)
                        ? ClampToSqlSmallDateTimeRange(convertedDateTime)
                        : ClampToSqlDateTimeRange(convertedDateTime))
                    : convertedDateTime;
            }
            catch
            {
                return doubleValue;
            }
        }
        else if (metadata is not null && IsDecimalSqlType(metadata.DataType) &&
                 value is string decimalRaw &&
                 decimal.TryParse(decimalRaw, NumberStyles.Any, CultureInfo.InvariantCulture, out var parsedDecimal))
        {
            // This keys off metadata.DataType, not the effective type, so it applies even when
            // targetSqlType names another type. NumberStyles.Any accepts group separators and
            // currency symbols. Math.Round defaults to banker's rounding, so "12.345" at scale 2
            // gives 12.34. A null or negative scale keeps full precision.
            return metadata.Scale is >= 0
                ? Math.Round(parsedDecimal, metadata.Scale.Value)
                : parsedDecimal;
        }
        else if (IsIntegerSqlDataType(sqlType) && TryConvertIntegerValue(value, sqlType, out var integralConvertedValue))
        {
            return integralConvertedValue;
        }
        else if (IsFloatSqlDataType(sqlType) && TryConvertFloatValue(value, out var floatConvertedValue))
        {
            return floatConvertedValue;
        }
        else if (IsIntegerSqlDataType(sqlType) && !IsNullValue(value))
        {
            // A non-null value that neither converter accepted becomes zero in the CLR type that
            // matches the column, so the row still binds instead of failing.
            return GetIntegerFallback(sqlType);
        }
        else if (IsFloatSqlDataType(sqlType) && !IsNullValue(value))
        {
            return GetFloatFallback(sqlType);
        }
        else if (value is string stringValue &&
                 !string.IsNullOrWhiteSpace(stringValue) &&
                 IsGuidSqlType(targetSqlType) &&
                 Guid.TryParse(stringValue, out var guidValue))
        {
            // Only the explicit targetSqlType is checked here, not metadata. Text that is not a
            // valid GUID falls through to the general string branch.
            return guidValue;
        }
        else if (value is string rawValue)
        {
            var trimmed = rawValue.Trim();
            if (trimmed.Length == 0)
            {
                // Blank or whitespace-only text is stored as NULL for every column type that
                // reaches this branch.
                return DBNull.Value;
            }

            if (metadata is not null && (metadata.DataType == "decimal" || metadata.DataType == "numeric") &&
                decimal.TryParse(trimmed, NumberStyles.Any, CultureInfo.InvariantCulture, out var decimalValue))
            {
                return metadata.Scale is >= 0
                    ? Math.Round(decimalValue, metadata.Scale.Value)
                    : decimalValue;
            }

            if (IsFloatSqlDataType(sqlType) && TryConvertFloatText(trimmed, out var convertedFloatValue))
            {
                return convertedFloatValue;
            }

            if (IsIntegerSqlDataType(sqlType) && TryConvertIntegerText(trimmed, sqlType, out var convertedIntegerValue))
            {
                return convertedIntegerValue;
            }

            // Date text tries the multi-format parser, then the current culture. If neither
            // accepts it, the current UTC time is used, clamped the same way as the parsed cases.
            if (IsDateTimeSqlType(sqlType))
            {
                if (TryParseDateTime(trimmed, out var parsedDateTime))
                {
                    return ShouldClampToLegacySqlDateTime(sqlType)
                        ? (string.Equals(sqlType, "smalldatetime", StringComparison.OrdinalIgnoreCase)
                            ? ClampToSqlSmallDateTimeRange(parsedDateTime)
                            : ClampToSqlDateTimeRange(parsedDateTime))
                        : parsedDateTime;
                }

                if (DateTime.TryParse(trimmed, CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal, out var currentCultureDateTime))
                {
                    return ShouldClampToLegacySqlDateTime(sqlType)
                        ? (string.Equals(sqlType, "smalldatetime", StringComparison.OrdinalIgnoreCase)
                            ? ClampToSqlSmallDateTimeRange(currentCultureDateTime)
                            : ClampToSqlDateTimeRange(currentCultureDateTime))
                        : currentCultureDateTime;
                }

                return ShouldClampToLegacySqlDateTime(sqlType)
                    ? (string.Equals(sqlType, "smalldatetime", StringComparison.OrdinalIgnoreCase)
                        ? ClampToSqlSmallDateTimeRange(DateTime.UtcNow)
                        : ClampToSqlDateTimeRange(DateTime.UtcNow))
                    : DateTime.UtcNow;
            }

            // Money, smallmoney and other decimal-family text is parsed without rounding here,
            // because no metadata scale was available in the earlier branches.
            if (IsDecimalSqlType(sqlType) && decimal.TryParse(trimmed, NumberStyles.Any, CultureInfo.InvariantCulture, out var decimalValueInvariant))
            {
                return decimalValueInvariant;
            }
        }

        // Text that reaches this point is returned untrimmed; the trimmed copy was used only for
        // parsing attempts.
        return value;
    }

    /// <summary>
    /// An explicit type wins over metadata. Both are trimmed and lowercased, so " NVarChar "
    /// becomes "nvarchar", and the result is empty when neither is given.
    /// </summary>
    private static string NormalizeSqlType(string? targetSqlType, SqlColumnMetadata? metadata)
    {
        if (!string.IsNullOrWhiteSpace(targetSqlType))
        {
            return targetSqlType.Trim().ToLowerInvariant();
        }

        return metadata?.DataType?.Trim().ToLowerInvariant() ?? string.Empty;
    }

    /// <summary>
    /// Parses text as a decimal, first with the invariant culture and then with the current one,
    /// and cuts off the fraction toward zero. For example, "-7.9" becomes -7. Values beyond the
    /// long range or the target type's range make the conversion throw, and the method then
    /// returns false.
    /// </summary>
    private static bool TryConvertIntegerText(string text, string targetSqlType, out object? value)
    {
        value = null;
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        // The invariant culture is tried first, so "1.5" always means one and a half; the current
        // culture is a second chance for text that uses local separators.
        if (!decimal.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out var decimalValue) &&
            !decimal.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out decimalValue))
        {
            return false;
        }

        try
        {
            var truncatedValue = decimal.Truncate(decimalValue);
            var signedValue = Convert.ToInt64(truncatedValue, CultureInfo.InvariantCulture);

            // Names are matched in lowercase, as NormalizeSqlType supplies them. The three narrow
            // types are range-checked and then boxed as decimal, so "300" for tinyint throws in
            // the checked cast and returns false. Bigint and unknown types get a long; numeric and
            // decimal keep the truncated decimal.
            value = targetSqlType switch
            {
                "tinyint" => (decimal)checked((byte)signedValue),
                "smallint" => (decimal)checked((short)signedValue),
                "int" => (decimal)checked((int)signedValue),
                "bigint" => signedValue,
                "numeric" => truncatedValue,
                "decimal" => truncatedValue,
                _ => signedValue
            };

            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Each zero is boxed in the CLR type for that column, so AddWithValue infers the matching SQL
    /// type; unknown names get a long zero.
    /// </summary>
    private static object GetIntegerFallback(string? sqlType)
    {
        // Passing null metadata only reuses the trim-and-lowercase rule, so "INT " still maps to
        // int.
        var normalized = NormalizeSqlType(sqlType, null);
        return normalized switch
        {
            "tinyint" => (byte)0,
            "smallint" => (short)0,
            "int" => 0,
            "bigint" => 0L,
            "numeric" => 0m,
            "decimal" => 0m,
            _ => 0L
        };
    }

    private static object GetFloatFallback(string? sqlType)
    {
        var normalized = NormalizeSqlType(sqlType, null);
        // Only real gets a single-precision zero; every other name, including float, gets a double
        // zero.
        return normalized == "real" ? 0f : 0d;
    }

    /// <summary>
    /// Widens each supported CLR numeric type to double and maps bool to 1 or 0. Dates become OLE
    /// Automation serials, and a DateTimeOffset loses its offset first. Decimal and long values
    /// beyond about 15 to 17 significant digits lose their low digits in the cast.
    /// </summary>
    private static bool TryConvertFloatValue(object? value, out object? normalizedValue)
    {
        normalizedValue = null;
        if (value is null || value == DBNull.Value)
        {
            return false;
        }

        if (value is double doubleValue)
        {
            normalizedValue = doubleValue;
            return true;
        }

        if (value is float floatValue)
        {
            normalizedValue = (double)floatValue;
            return true;
        }

        if (value is decimal decimalValue)
        {
            normalizedValue = (double)decimalValue;
            return true;
        }

        if (value is int intValue)
        {
            normalizedValue = (double)intValue;
            return true;
        }

        if (value is long longValue)
        {
            normalizedValue = (double)longValue;
            return true;
        }

        if (value is short shortValue)
        {
            normalizedValue = (double)shortValue;
            return true;
        }

        if (value is byte byteValue)
        {
            normalizedValue = (double)byteValue;
            return true;
        }

        if (value is bool boolValue)
        {
            normalizedValue = boolValue ? 1d : 0d;
            return true;
        }

        if (value is DateTime dateTimeValue)
        {
            normalizedValue = dateTimeValue.ToOADate();
            return true;
        }

        if (value is DateTimeOffset dateTimeOffsetValue)
        {
            normalizedValue = dateTimeOffsetValue.DateTime.ToOADate();
            return true;
        }

        if (value is string stringValue)
        {
            return TryConvertFloatText(stringValue, out normalizedValue);
        }

        // Types not listed above, such as unsigned integers, are formatted as invariant text and
        // parsed like any other string.
        if (TryConvertFloatText(Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty, out normalizedValue))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Numeric readings are tried before date readings, so text that parses as an invariant number
    /// is never turned into a date serial. The remaining steps widen the search: current-culture
    /// numbers, text with commas removed, and dates under looser styles.
    /// </summary>
    private static bool TryConvertFloatText(string text, out object? normalizedValue)
    {
        normalizedValue = null;
        // The null-conditional call lets null input fail cleanly despite the non-nullable
        // parameter.
        var sourceText = text?.Trim();
        if (string.IsNullOrWhiteSpace(sourceText))
        {
            return false;
        }

        if (double.TryParse(sourceText, NumberStyles.Any, CultureInfo.InvariantCulture, out var parsedDouble))
        {
            normalizedValue = parsedDouble;
            return true;
        }

        if (TryParseDateTime(sourceText, out var parsedDateTime))
        {
            normalizedValue = parsedDateTime.ToOADate();
            return true;
        }

        if (double.TryParse(sourceText, NumberStyles.Any, CultureInfo.CurrentCulture, out parsedDouble))
        {
            normalizedValue = parsedDouble;
            return true;
        }

        if (double.TryParse(sourceText.Replace(",", string.Empty), NumberStyles.Any, CultureInfo.InvariantCulture, out parsedDouble))
        {
            normalizedValue = parsedDouble;
            return true;
        }

        if (DateTime.TryParse(sourceText, CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal, out var currentCultureDateTime))
        {
            normalizedValue = currentCultureDateTime.ToOADate();
            return true;
        }

        // These flags accept extra spaces around and between date parts that the earlier date
        // attempts rejected.
        var parseStyle = DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AssumeLocal;
        if (DateTime.TryParse(sourceText, CultureInfo.InvariantCulture, parseStyle, out var invariantParsed))
        {
            normalizedValue = invariantParsed.ToOADate();
            return true;
        }

        if (DateTime.TryParse(sourceText, CultureInfo.CurrentCulture, parseStyle, out var currentParsed))
        {
            normalizedValue = currentParsed.ToOADate();
            return true;
        }

        return false;
    }

    /// <summary>
    /// The time type is deliberately absent from this list, so time columns never enter the date
    /// handling in NormalizeDbValue.
    /// </summary>
    private static bool IsDateTimeSqlType(string? targetSqlType)
    {
        if (string.IsNullOrWhiteSpace(targetSqlType))
        {
            return false;
        }

        var normalized = targetSqlType.Trim();
        return normalized.Equals("date", StringComparison.OrdinalIgnoreCase) ||
               normalized.Equals("datetime", StringComparison.OrdinalIgnoreCase) ||
               normalized.Equals("datetime2", StringComparison.OrdinalIgnoreCase) ||
               normalized.Equals("datetimeoffset", StringComparison.OrdinalIgnoreCase) ||
               normalized.Equals("smalldatetime", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The general parsers run first, and the invariant one reads ambiguous slash dates
    /// month-first, so the day-first exact formats matter only for text both general parsers
    /// reject. With AssumeLocal, text without an offset counts as local time, and text with an
    /// offset is converted to local time.
    /// </summary>
    private static bool TryParseDateTime(string text, out DateTime parsedDateTime)
    {
        if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out parsedDateTime))
        {
            return true;
        }

        if (DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal, out parsedDateTime))
        {
            return true;
        }

        if (DateTime.TryParseExact(
                text,
                [
                    "dd/MM/yyyy",
                    "dd/MM/yyyy HH:mm:ss",
                    "dd/MM/yyyy HH:mm:ss.fff",
                    "MM/dd/yyyy",
                    "MM/dd/yyyy HH:mm:ss",
                    "MM/dd/yyyy HH:mm:ss.fff",
                    "yyyy-MM-dd",
                    "yyyy/MM/dd",
                    "yyyy-MM-dd HH:mm:ss",
                    "yyyy-MM-dd HH:mm:ss.fff",
                    "yyyy.MM.dd HH:mm:ss",
                    "yyyy-MM-dd'T'HH:mm:ss",
                    "o",
                    "s"
                ],
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeLocal,
                out parsedDateTime))
        {
            return true;
        }

        // These exact formats use invariant English month abbreviations and a 12-hour clock with
        // an AM/PM designator.
        if (DateTime.TryParseExact(
                text,
                [
                    "yyyy-MM-ddTHH:mm:ss.fffZ",
                    "yyyy-MM-ddTHH:mm:ss",
                    "dd-MMM-yyyy",
                    "dd-MMM-yy",
                    "MMM dd, yyyy",
                    "dd/MM/yyyy hh:mm:ss tt",
                    "MM/dd/yyyy hh:mm:ss tt"
                ],
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeLocal,
                out parsedDateTime))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Money and smallmoney count as decimal types, so decimal-text parsing applies to them too.
    /// </summary>
    private static bool IsDecimalSqlType(string? targetSqlType)
    {
        if (string.IsNullOrWhiteSpace(targetSqlType))
        {
            return false;
        }

        var normalized = targetSqlType.Trim();
        return normalized.Equals("decimal", StringComparison.OrdinalIgnoreCase) ||
               normalized.Equals("numeric", StringComparison.OrdinalIgnoreCase) ||
               normalized.Equals("money", StringComparison.OrdinalIgnoreCase) ||
               normalized.Equals("smallmoney", StringComparison.OrdinalIgnoreCase);
    }

    private static object? TruncateValueForMetadata(object? value, string? targetSqlType, SqlColumnMetadata? metadata)
    {
        // A null, zero or negative MaxLength leaves the value untouched.
        if (metadata?.MaxLength is not > 0)
        {
            return value;
        }

        var maxLength = metadata.MaxLength.Value;

        if (IsStringSqlType(targetSqlType))
        {
            // Any non-string value is turned into its invariant text, so a string column receives
            // a string even when the source value was numeric.
            var asText = value as string ?? Convert.ToString(value, CultureInfo.InvariantCulture);
            if (asText is null)
            {
                return value;
            }

            // Unicode types have their length halved, so nvarchar with MaxLength 100 keeps at most
            // 50 characters, and the first characters are the ones kept.
            var effectiveMaxLength = GetMaxLengthInCharacters(targetSqlType, maxLength);
            if (effectiveMaxLength > 0 && asText.Length > effectiveMaxLength)
            {
                return asText[..effectiveMaxLength];
            }

            return asText;
        }

        // Byte arrays longer than MaxLength keep only their leading MaxLength bytes in a new
        // array; the source array is left unchanged.
        if (IsBinarySqlType(targetSqlType) && value is byte[] asBytes && asBytes.Length > maxLength)
        {
            var truncated = new byte[maxLength];
            Array.Copy(asBytes, truncated, maxLength);
            return truncated;
        }

        return value;
    }

    /// <summary>
    /// Treats MaxLength as a byte count and converts it to characters for two-byte Unicode types,
    /// using integer division, so 101 gives 50.
    /// </summary>
    private static int GetMaxLengthInCharacters(string? targetSqlType, int maxLength)
    {
        if (maxLength <= 0)
        {
            return maxLength;
        }

        if (string.IsNullOrWhiteSpace(targetSqlType))
        {
            return maxLength;
        }

        // The only caller passes string types, so the "n" prefix picks out nchar, nvarchar and
        // ntext.
        return targetSqlType.Trim().StartsWith("n", StringComparison.OrdinalIgnoreCase) && maxLength > 0
            ? maxLength / 2
            : maxLength;
    }

    private static bool IsStringSqlType(string? targetSqlType)
    {
        if (string.IsNullOrWhiteSpace(targetSqlType))
        {
            return false;
        }

        var normalized = targetSqlType.Trim();
        return normalized.Equals("char", StringComparison.OrdinalIgnoreCase) ||
               normalized.Equals("nchar", StringComparison.OrdinalIgnoreCase) ||
               normalized.Equals("varchar", StringComparison.OrdinalIgnoreCase) ||
               normalized.Equals("nvarchar", StringComparison.OrdinalIgnoreCase) ||
               normalized.Equals("text", StringComparison.OrdinalIgnoreCase) ||
               normalized.Equals("ntext", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A byte array is returned as the same instance and memory blocks are copied. A Guid uses
    /// .NET's ToByteArray layout, in which the first three groups are little-endian. Any other
    /// value becomes the UTF-8 bytes of its invariant text, so 42 becomes the two bytes of "42".
    /// </summary>
    private static object NormalizeBinaryValue(object? value)
    {
        return value switch
        {
            byte[] bytes => bytes,
            Memory<byte> memory => memory.ToArray(),
            ReadOnlyMemory<byte> memory => memory.ToArray(),
            Guid guid => guid.ToByteArray(),
            string text => NormalizeBinaryText(text),
            _ => Encoding.UTF8.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty)
        };
    }

    /// <summary>
    /// Decoding order is hex with a "0x" prefix, then Base64, then raw UTF-8. "0x0A1B" gives two
    /// bytes, but text that happens to be valid Base64, such as "abcd", yields three decoded bytes
    /// rather than its four characters.
    /// </summary>
    private static object NormalizeBinaryText(string text)
    {
        var trimmed = text.Trim();
        if (trimmed.Length == 0)
        {
            return DBNull.Value;
        }

        if (trimmed.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
        {
            var hex = trimmed[2..];
            // An odd digit count cannot be hex, so such text goes straight to the Base64 attempt.
            if (hex.Length % 2 == 0)
            {
                try
                {
                    return Convert.FromHexString(hex);
                }
                catch
                {
                    // Fall through to other binary parsing strategies.
                }
            }
        }

        try
        {
            return Convert.FromBase64String(trimmed);
        }
        catch
        {
            return Encoding.UTF8.GetBytes(trimmed);
        }
    }

    /// <summary>
    /// An empty type clamps too, which matters in the DateTimeOffset branch, where no type check
    /// comes first.
    /// </summary>
    private static bool ShouldClampToLegacySqlDateTime(string? targetSqlType)
    {
        if (string.IsNullOrWhiteSpace(targetSqlType))
        {
            return true;
        }

        var normalized = targetSqlType.Trim();
        return normalized.Equals("datetime", StringComparison.OrdinalIgnoreCase) ||
               normalized.Equals("smalldatetime", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Timestamp and rowversion count as binary, so their values go through byte conversion and are
    /// bound as VarBinary.
    /// </summary>
    private static bool IsBinarySqlType(string? targetSqlType)
    {
        if (string.IsNullOrWhiteSpace(targetSqlType))
        {
            return false;
        }

        var normalized = targetSqlType.Trim();
        return normalized.Equals("binary", StringComparison.OrdinalIgnoreCase) ||
               normalized.Equals("varbinary", StringComparison.OrdinalIgnoreCase) ||
               normalized.Equals("image", StringComparison.OrdinalIgnoreCase) ||
               normalized.Equals("timestamp", StringComparison.OrdinalIgnoreCase) ||
               normalized.Equals("rowversion", StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsGuidSqlType(string? targetSqlType)
    {
        if (string.IsNullOrWhiteSpace(targetSqlType))
        {
            return false;
        }

        return targetSqlType.Trim().Equals("uniqueidentifier", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Values outside the smalldatetime bounds snap to the nearest bound. Values inside are rounded
    /// to the nearest minute by adding 30 seconds when the seconds are 30 or more and then dropping
    /// the seconds: 10:15:30 becomes 10:16, 10:15:29.9 becomes 10:15. The input's Kind is kept, and
    /// the comparisons ignore Kind.
    /// </summary>
    private static DateTime ClampToSqlSmallDateTimeRange(DateTime value)
    {
        var minValue = new DateTime(1900, 1, 1);
        var maxValue = new DateTime(2079, 6, 6, 23, 59, 0);

        if (value < minValue)
        {
            return minValue;
        }

        if (value > maxValue)
        {
            return maxValue;
        }

        var roundedToMinute = value.AddSeconds(value.Second >= 30 ? 30 : 0);
        var truncated = new DateTime(
            roundedToMinute.Year,
            roundedToMinute.Month,
            roundedToMinute.Day,
            roundedToMinute.Hour,
            roundedToMinute.Minute,
            0,
            roundedToMinute.Kind);

        return truncated > maxValue ? maxValue : truncated;
    }

    /// <summary>
    /// Snaps values to the class's datetime bounds and otherwise returns them unchanged, with no
    /// rounding of the time part.
    /// </summary>
    private static DateTime ClampToSqlDateTimeRange(DateTime value)
    {
        if (value < SqlDateTimeMinValue)
        {
            return SqlDateTimeMinValue;
        }

        if (value > SqlDateTimeMaxValue)
        {
            return SqlDateTimeMaxValue;
        }

        return value;
    }

    /// <summary>
    /// Null gives an empty string, so names can be compared case-insensitively without null checks.
    /// </summary>
    private static string NormalizeName(string name) => (name ?? string.Empty).Trim().ToLowerInvariant();

    /// <summary>
    /// Closing brackets are doubled before wrapping, so "a]b" becomes "[a]]b]" and the name cannot
    /// close the bracket early.
    /// </summary>
    private static string EscapeSqlIdentifier(string name) => "[" + (name ?? string.Empty).Replace("]", "]]") + "]";

    /// <summary>
    /// Uses the same bracket-and-double rule as EscapeSqlIdentifier.
    /// </summary>
    private static string EscapeAccessIdentifier(string name) => "[" + (name ?? string.Empty).Replace("]", "]]") + "]";

    private sealed partial record AccessColumnDefinition(
        string Name,
        int Ordinal,
        int DataType,
        int? CharacterMaximumLength,
        int? NumericPrecision,
        int? NumericScale,
        bool IsNullable);
}
