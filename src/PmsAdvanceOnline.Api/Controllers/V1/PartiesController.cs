/*
 * Lists parties with paging and search, and returns one party by code. Both endpoints delegate to
 * IPartyService. Only the detail endpoint maps results: InvalidOperationException to 400 and null
 * to 404.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Party;

namespace PmsAdvanceOnline.Api.Controllers.V1;

[ApiController]
[Authorize]
[Route("api/v1/parties")]
public class PartiesController : ControllerBase
{
    private readonly IPartyService _partyService;

    public PartiesController(IPartyService partyService)
    {
        _partyService = partyService;
    }

    /// <summary>
    /// Defaults of 50 and 0 apply when the query omits them; values are passed on unchecked, so
    /// negative ones reach the service.
    /// </summary>
    [HttpGet]
    public async Task<ActionResult<IReadOnlyList<PartyListItemResponse>>> List(
        [FromQuery] int limit = 50,
        [FromQuery] int offset = 0,
        [FromQuery] string? search = null,
        CancellationToken cancellationToken = default)
    {
        var response = await _partyService.GetPartiesAsync(limit, offset, search, cancellationToken);
        return Ok(response);
    }

    /// <summary>
    /// The int constraint means a non-numeric code does not match this route, and routing answers
    /// 404.
    /// </summary>
    [HttpGet("{partyCode:int}")]
    public async Task<ActionResult<PartyDetailResponse>> Detail(int partyCode, CancellationToken cancellationToken)
    {
        PartyDetailResponse? item;
        try
        {
            item = await _partyService.GetPartyDetailAsync(partyCode, cancellationToken);
        }
        catch (InvalidOperationException ex)
        {
            // The service rejects codes of zero or less, as for products: a 400, not a 500.
            return BadRequest(new { message = ex.Message });
        }

        // A null from the service means no such party.
        if (item is null)
        {
            return NotFound(new { message = "Party not found." });
        }

        return Ok(item);
    }
}
