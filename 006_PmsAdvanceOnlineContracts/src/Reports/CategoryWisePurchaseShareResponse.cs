namespace PmsAdvanceOnline.Contracts.Reports;

public class CategoryWisePurchaseShareResponse
{
}
