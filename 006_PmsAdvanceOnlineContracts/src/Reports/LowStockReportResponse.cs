namespace PmsAdvanceOnline.Contracts.Reports;

public class LowStockReportResponse
{
}
