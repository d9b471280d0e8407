namespace PmsAdvanceOnline.Contracts.Reports;

public class AverageOrderSizeResponse
{
}
