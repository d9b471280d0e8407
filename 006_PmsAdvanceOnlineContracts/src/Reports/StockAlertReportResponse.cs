namespace PmsAdvanceOnline.Contracts.Reports;

public class StockAlertReportResponse
{
}
