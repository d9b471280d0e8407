namespace PmsAdvanceOnline.Contracts.Reports;

public class CategoryWiseSalesResponse
{
}
