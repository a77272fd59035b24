using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace AltaLia.EReceipt.WebUI.Pages
{
    [Authorize]
    [Route("/reports/{page:int}")]
    public partial class Reports : ReportsBase
    {
    }
}
