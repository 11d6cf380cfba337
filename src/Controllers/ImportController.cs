/*
 * Runs a full import for one AbfSystem from the shared ABF directory and then an export for the
 * same system, and returns both logs as one HTML page. Each phase catches its own exception, so an
 * error in the import is logged and the export still runs.
 */
using System.Text;
using System.Threading.Tasks;
using GarraRex.Models;
using GarraRex.Services;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;

namespace GarraRex.Controllers
{
    public class ImportController : Controller
    {
        IWebHostEnvironment hostingEnvironment;
        ImportService importService;
        ExportService exportService;
        public ImportController(IWebHostEnvironment hostingEnvironment, ImportService importService, ExportService exportService)
        {
            this.hostingEnvironment = hostingEnvironment;
            this.importService = importService;
            this.exportService = exportService;

        }

        /// <summary>
        /// Imports and exports AbfSystem.Hacker.
        /// </summary>
        public Task<IActionResult> ImportAbfHacker()
        {
            return this.import(AbfSystem.Hacker);
        }

        /// <summary>
        /// Imports and exports AbfSystem.Vlackovna.
        /// </summary>
        public Task<IActionResult> ImportAbfNorririx()
        {
            return this.import(AbfSystem.Vlackovna);
        }

        private async Task<IActionResult> import(AbfSystem abfSystem)
        {
            var importPath = ImportExportBase.GetAbfDirectory(hostingEnvironment);
            var sb = new StringBuilder();
            try
            {
                await importService.ImportFull(importPath, true, abfSystem);
            }
            catch (System.Exception e)
            {
                // Stack-trace line breaks become HTML breaks so the trace reads line by line in
                // the returned page.
                sb.AppendLine($"ERROR: {e.Message} <br/>{e.StackTrace.Replace(System.Environment.NewLine, "<br />")}");
            }
            // Runs after the try/catch, so the service's log follows any error line in the output.
            importService.CreateWebLog(sb);
            sb.AppendLine($"<br /><hr />Import Ok.");
            sb.AppendLine($"<br /><br />Starting export.<br /><hr />");

            try
            {
                exportService.Export(abfSystem);
            }
            catch (System.Exception e)
            {
                sb.AppendLine($"ERROR: {e.Message} <br/>{e.StackTrace.Replace(System.Environment.NewLine, "<br />")}");
            }
            exportService.CreateWebLog(sb);
            sb.AppendLine($"<br /><hr />Export ended.");

            return this.Content(sb.ToString(), "text/html", Encoding.UTF8);
        }
    }
}
