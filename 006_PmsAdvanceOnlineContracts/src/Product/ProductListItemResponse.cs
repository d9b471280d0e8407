namespace PmsAdvanceOnline.Contracts.Product;

public class ProductListItemResponse
{
}
