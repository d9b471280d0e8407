namespace PmsAdvanceOnline.Contracts.Reports;

public class OutstandingOverLimitCustomersResponse
{
}
