namespace PmsAdvanceOnline.Contracts.Reports;

public class BrandWisePurchaseMixResponse
{
}
