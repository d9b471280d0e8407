namespace PmsAdvanceOnline.Contracts.Reports;

public class CustomerTypeClassificationResponse
{
}
