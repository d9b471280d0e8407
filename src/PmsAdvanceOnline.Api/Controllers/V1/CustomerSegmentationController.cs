/*
 * Exposes seven read-only customer segmentation reports as authenticated HTTP GET endpoints under
 * api/v1/customer-segmentation. Each action binds its optional filters from the query string and
 * passes them, with the request's cancellation token, to one injected report service. It then
 * returns whatever that service produces in a 200 OK response. The controller keeps no state
 * beyond the service references supplied by dependency injection, so actions share nothing and can
 * be called in any order.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using PmsAdvanceOnline.Application.Abstractions;

namespace PmsAdvanceOnline.Api.Controllers.V1;

/// <summary>
/// Putting [Authorize] on the class requires authentication for every action. [ApiController] makes
/// the framework answer with 400 by itself, before the action runs, when a query value such as a
/// date or integer cannot be bound.
/// </summary>
[ApiController]
[Authorize]
[Route("api/v1/customer-segmentation")]
public class CustomerSegmentationController : ControllerBase
{
    /// <summary>
    /// There is one service per report. Each field is set once in the constructor and read by
    /// exactly one action below.
    /// </summary>
    private readonly IActiveNewDormantCustomersReportService _activeNewDormantCustomersReportService;
    private readonly IDormantChurnRiskCustomersReportService _dormantChurnRiskCustomersReportService;
    private readonly ICustomerTypeClassificationReportService _customerTypeClassificationReportService;
    private readonly IHighValueVsHighVolumeCustomersReportService _highValueVsHighVolumeCustomersReportService;
    private readonly IPurchaseBehaviourMatrixReportService _purchaseBehaviourMatrixReportService;
    private readonly IDormantCustomersListReportService _dormantCustomersListReportService;
    private readonly IOutstandingOverLimitCustomersReportService _outstandingOverLimitCustomersReportService;

    /// <summary>
    /// All seven dependencies come from the DI container and are stored without null checks, so a
    /// missing registration shows up as a resolution failure when the controller is created.
    /// </summary>
    public CustomerSegmentationController(
        IActiveNewDormantCustomersReportService activeNewDormantCustomersReportService,
        IDormantChurnRiskCustomersReportService dormantChurnRiskCustomersReportService,
        ICustomerTypeClassificationReportService customerTypeClassificationReportService,
        IHighValueVsHighVolumeCustomersReportService highValueVsHighVolumeCustomersReportService,
        IPurchaseBehaviourMatrixReportService purchaseBehaviourMatrixReportService,
        IDormantCustomersListReportService dormantCustomersListReportService,
        IOutstandingOverLimitCustomersReportService outstandingOverLimitCustomersReportService)
    {
        _activeNewDormantCustomersReportService = activeNewDormantCustomersReportService;
        _dormantChurnRiskCustomersReportService = dormantChurnRiskCustomersReportService;
        _customerTypeClassificationReportService = customerTypeClassificationReportService;
        _highValueVsHighVolumeCustomersReportService = highValueVsHighVolumeCustomersReportService;
        _purchaseBehaviourMatrixReportService = purchaseBehaviourMatrixReportService;
        _dormantCustomersListReportService = dormantCustomersListReportService;
        _outstandingOverLimitCustomersReportService = outstandingOverLimitCustomersReportService;
    }

    /// <summary>
    /// Every query parameter is nullable, so an omitted one reaches the service as null, and the
    /// controller adds no defaults or range checks. For example, ?newWithinDays=30 with no dates is
    /// forwarded as (null, null, 30, null).
    /// </summary>
    [HttpGet("active-new-dormant-customers")]
    public async Task<ActionResult<PmsAdvanceOnline.Contracts.Reports.ActiveNewDormantCustomersResponse>> ActiveNewDormantCustomers(
        [FromQuery] DateTime? fromDate,
        [FromQuery] DateTime? toDate,
        [FromQuery] int? newWithinDays,
        [FromQuery] int? dormantAfterDays,
        CancellationToken cancellationToken)
    {
        var result = await _activeNewDormantCustomersReportService.GetReportAsync(
            fromDate,
            toDate,
            newWithinDays,
            dormantAfterDays,
            cancellationToken);

        return Ok(result);
    }

    /// <summary>
    /// This action forwards three day thresholds unchanged. Their relative order (at-risk,
    /// churn-risk, dormant) is not enforced at this layer.
    /// </summary>
    [HttpGet("dormant-churn-risk-customers")]
    public async Task<ActionResult<PmsAdvanceOnline.Contracts.Reports.DormantChurnRiskCustomersResponse>> DormantChurnRiskCustomers(
        [FromQuery] DateTime? fromDate,
        [FromQuery] DateTime? toDate,
        [FromQuery] int? atRiskAfterDays,
        [FromQuery] int? churnRiskAfterDays,
        [FromQuery] int? dormantAfterDays,
        CancellationToken cancellationToken)
    {
        var result = await _dormantChurnRiskCustomersReportService.GetReportAsync(
            fromDate,
            toDate,
            atRiskAfterDays,
            churnRiskAfterDays,
            dormantAfterDays,
            cancellationToken);

        return Ok(result);
    }

    /// <summary>
    /// It takes no filters and forwards only the cancellation token, so the response depends
    /// entirely on the service.
    /// </summary>
    [HttpGet("customer-type-classification")]
    public async Task<ActionResult<PmsAdvanceOnline.Contracts.Reports.CustomerTypeClassificationResponse>> CustomerTypeClassification(
        CancellationToken cancellationToken)
    {
        var result = await _customerTypeClassificationReportService.GetReportAsync(cancellationToken);

        return Ok(result);
    }

    /// <summary>
    /// Only a date range is accepted, and a fromDate later than toDate is not rejected here.
    /// </summary>
    [HttpGet("high-value-vs-high-volume-customers")]
    public async Task<ActionResult<PmsAdvanceOnline.Contracts.Reports.HighValueVsHighVolumeCustomersResponse>> HighValueVsHighVolumeCustomers(
        [FromQuery] DateTime? fromDate,
        [FromQuery] DateTime? toDate,
        CancellationToken cancellationToken)
    {
        var result = await _highValueVsHighVolumeCustomersReportService.GetReportAsync(fromDate, toDate, cancellationToken);

        return Ok(result);
    }

    [HttpGet("purchase-behaviour-matrix")]
    public async Task<ActionResult<PmsAdvanceOnline.Contracts.Reports.PurchaseBehaviourMatrixResponse>> PurchaseBehaviourMatrix(
        CancellationToken cancellationToken)
    {
        var result = await _purchaseBehaviourMatrixReportService.GetReportAsync(cancellationToken);

        return Ok(result);
    }

    /// <summary>
    /// This report takes an end date and a threshold but no fromDate. It awaits inside Ok instead
    /// of through a local variable, which behaves the same as the other actions.
    /// </summary>
    [HttpGet("dormant-customers-list")]
    public async Task<ActionResult<PmsAdvanceOnline.Contracts.Reports.DormantCustomersListResponse>> DormantCustomersList(
        [FromQuery] DateTime? toDate,
        [FromQuery] int? dormantAfterDays,
        CancellationToken cancellationToken)
    {
        return Ok(await _dormantCustomersListReportService.GetReportAsync(toDate, dormantAfterDays, cancellationToken));
    }

    /// <summary>
    /// It has no parameters. The token is bound to the request, so an aborted HTTP request cancels
    /// the service call.
    /// </summary>
    [HttpGet("outstanding-over-limit-customers")]
    public async Task<ActionResult<PmsAdvanceOnline.Contracts.Reports.OutstandingOverLimitCustomersResponse>> OutstandingOverLimitCustomers(
        CancellationToken cancellationToken)
    {
        return Ok(await _outstandingOverLimitCustomersReportService.GetReportAsync(cancellationToken));
    }
}
