namespace PmsAdvanceOnline.Contracts.Sales;

public class SalesSummaryResponse
{
}
