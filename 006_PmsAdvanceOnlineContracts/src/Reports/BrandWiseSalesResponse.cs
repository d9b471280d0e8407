namespace PmsAdvanceOnline.Contracts.Reports;

public class BrandWiseSalesResponse
{
}
