namespace PmsAdvanceOnline.Contracts.Reports;

public class DormantCustomersListResponse
{
}
