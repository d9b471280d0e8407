namespace PmsAdvanceOnline.Contracts.Orders;

public class AverageOrderValueResponse
{
}
