namespace PmsAdvanceOnline.Contracts.Reports;

public class StockSummaryResponse
{
}
