/*
 * Exposes the purchase register to signed-in callers as a filtered, paged list and a single
 * invoice's detail, each handed straight to the injected purchase service along with the request's
 * cancellation token.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using PmsAdvanceOnline.Application.Abstractions;

namespace PmsAdvanceOnline.Api.Controllers.V1;

[ApiController]
[Authorize]
[Route("api/v1/purchase")]
public class PurchaseController : ControllerBase
{
    private readonly IPurchaseService _purchaseService;

    public PurchaseController(IPurchaseService purchaseService)
    {
        _purchaseService = purchaseService;
    }

    [HttpGet("register")]
    public async Task<ActionResult<IReadOnlyList<PmsAdvanceOnline.Contracts.Purchase.PurchaseListItemResponse>>> Register(
        [FromQuery] DateTime? fromDate,
        [FromQuery] DateTime? toDate,
        [FromQuery] int limit = 50,
        [FromQuery] int offset = 0,
        [FromQuery] string? search = null,
        CancellationToken cancellationToken = default)
    {
        // Query values go to the service unchanged; limit falls back to 50 and offset to 0 when
        // omitted, and no range check happens here.
        var result = await _purchaseService.GetRegisterAsync(fromDate, toDate, limit, offset, search, cancellationToken);
        return Ok(result);
    }

    [HttpGet("register/{invoiceNo}")]
    public async Task<ActionResult<PmsAdvanceOnline.Contracts.Purchase.PurchaseDetailResponse>> RegisterDetail(
        string invoiceNo,
        CancellationToken cancellationToken)
    {
        var invoice = await _purchaseService.GetPurchaseDetailAsync(invoiceNo, cancellationToken);
        // A null detail means no invoice matched, which is answered as 404 with a message body.
        if (invoice is null)
        {
            return NotFound(new { message = "Purchase invoice not found." });
        }

        return Ok(invoice);
    }
}
