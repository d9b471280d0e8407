namespace PmsAdvanceOnline.Contracts.Orders;

public class WebOrderOverviewResponse
{
}
