namespace PmsAdvanceOnline.Contracts.Reports;

public class DormantChurnRiskCustomersResponse
{
}
