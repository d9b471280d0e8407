namespace PmsAdvanceOnline.Contracts.Reports;

public class ActiveNewDormantCustomersResponse
{
}
