/*
 * Wraps a list of category pairs, each with an integer FrequencyFlag; the list starts empty.
 */
namespace PmsAdvanceOnline.Contracts.Reports;

public class FrequentlyBoughtTogetherItemsResponse
{
    public List<TempFrequentlyBoughtData> Results { get; set; } = new();
}

public class TempFrequentlyBoughtData
{
    public string Category1 { get; set; } = string.Empty;
    public string Category2 { get; set; } = string.Empty;
    public int FrequencyFlag { get; set; }
}
