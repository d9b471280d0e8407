namespace PmsAdvanceOnline.Contracts.Reports;

public class TopCustomersByProductVarietyResponse
{
}
