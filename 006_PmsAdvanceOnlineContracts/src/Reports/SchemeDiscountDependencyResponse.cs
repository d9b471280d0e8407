namespace PmsAdvanceOnline.Contracts.Reports;

public class SchemeDiscountDependencyResponse
{
}
