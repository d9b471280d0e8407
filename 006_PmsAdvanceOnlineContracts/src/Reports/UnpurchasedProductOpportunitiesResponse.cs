namespace PmsAdvanceOnline.Contracts.Reports;

public class UnpurchasedProductOpportunitiesResponse
{
}
