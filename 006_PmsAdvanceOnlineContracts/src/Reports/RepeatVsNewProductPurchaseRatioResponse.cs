namespace PmsAdvanceOnline.Contracts.Reports;

public class RepeatVsNewProductPurchaseRatioResponse
{
}
