namespace PmsAdvanceOnline.Contracts.Reports;

public class TopPurchasedSkusResponse
{
}
