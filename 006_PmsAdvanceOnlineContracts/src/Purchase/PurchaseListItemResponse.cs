namespace PmsAdvanceOnline.Contracts.Purchase;

public class PurchaseListItemResponse
{
}
