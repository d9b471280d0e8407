namespace PmsAdvanceOnline.Contracts.Orders;

public class PendingOrdersReportResponse
{
}
