namespace PmsAdvanceOnline.Contracts.Reports;

public class CustomerWiseSalesResponse
{
}
