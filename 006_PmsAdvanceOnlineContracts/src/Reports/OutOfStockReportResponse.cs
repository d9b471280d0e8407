namespace PmsAdvanceOnline.Contracts.Reports;

public class OutOfStockReportResponse
{
}
