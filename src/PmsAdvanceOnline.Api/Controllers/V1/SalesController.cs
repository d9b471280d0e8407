/*
 * Serves sales data to signed-in callers as a date-ranged summary, a paged invoice list, and one
 * invoice's printable form, all fetched from the injected sales service. Both single-invoice
 * routes return the same print response and turn a missing invoice into 404.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using PmsAdvanceOnline.Application.Abstractions;

namespace PmsAdvanceOnline.Api.Controllers.V1;

[ApiController]
[Authorize]
[Route("api/v1/sales")]
public class SalesController : ControllerBase
{
    private readonly ISalesService _salesService;

    public SalesController(ISalesService salesService)
    {
        _salesService = salesService;
    }

    [HttpGet("summary")]
    public async Task<ActionResult<PmsAdvanceOnline.Contracts.Sales.SalesSummaryResponse>> Summary(
        [FromQuery] DateTime? fromDate,
        [FromQuery] DateTime? toDate,
        CancellationToken cancellationToken)
    {
        // Either date may be null, and both are passed on as given.
        var result = await _salesService.GetSummaryAsync(fromDate, toDate, cancellationToken);
        return Ok(result);
    }

    [HttpGet("invoices")]
    public async Task<ActionResult<IReadOnlyList<PmsAdvanceOnline.Contracts.Sales.InvoiceListItemResponse>>> Invoices(
        [FromQuery] DateTime? fromDate,
        [FromQuery] DateTime? toDate,
        [FromQuery] int limit = 50,
        [FromQuery] int offset = 0,
        [FromQuery] string? search = null,
        CancellationToken cancellationToken = default)
    {
        // An omitted limit becomes 50 and an omitted offset becomes 0; search stays null when
        // absent.
        var result = await _salesService.GetInvoicesAsync(fromDate, toDate, limit, offset, search, cancellationToken);
        return Ok(result);
    }

    [HttpGet("invoices/{invoiceNo}")]
    public async Task<ActionResult<PmsAdvanceOnline.Contracts.Sales.InvoicePrintResponse>> Invoice(
        string invoiceNo,
        CancellationToken cancellationToken)
    {
        // The service signals an unknown invoice number by throwing KeyNotFoundException, whose
        // message becomes the 404 body; any other exception is not caught here.
        try
        {
            var result = await _salesService.GetInvoicePrintAsync(invoiceNo, cancellationToken);
            return Ok(result);
        }
        catch (KeyNotFoundException exception)
        {
            return NotFound(new { message = exception.Message });
        }
    }

    [HttpGet("invoices/{invoiceNo}/print")]
    public async Task<ActionResult<PmsAdvanceOnline.Contracts.Sales.InvoicePrintResponse>> InvoicePrint(
        string invoiceNo,
        CancellationToken cancellationToken)
    {
        // This runs the same lookup as the invoices/{invoiceNo} route, so both URLs yield
        // identical output.
        try
        {
            var result = await _salesService.GetInvoicePrintAsync(invoiceNo, cancellationToken);
            return Ok(result);
        }
        catch (KeyNotFoundException exception)
        {
            return NotFound(new { message = exception.Message });
        }
    }
}
