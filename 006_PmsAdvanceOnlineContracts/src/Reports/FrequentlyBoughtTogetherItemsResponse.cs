using PmsAdvanceOnline.Contracts.AdvanceOnline;

namespace PmsAdvanceOnline.Contracts.Reports;

public class FrequentlyBoughtTogetherItemsResponse
{
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public int Total { get; set; }
    public List<NearToLimitItemResponse> Items { get; set; } = new();
    public List<TempFrequentlyBoughtData> Results { get; set; } = new();
}

public class TempFrequentlyBoughtData
{
    public string Category1 { get; set; } = string.Empty;
    public string Category2 { get; set; } = string.Empty;
    public int FrequencyFlag { get; set; }
}
