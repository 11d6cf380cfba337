/*
 * Exposes maintenance actions: copying images from a sibling "abf3" directory, and checking for
 * missing images for one of two AbfSystem values. Each action collects its output in a
 * StringBuilder and returns it as plain text.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Develope.Membership;
using GarraRex.Services;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;

namespace GarraRex.Controllers
{
    public class MaintenanceController : Controller
    {
        MaintenanceService maintenanceService;
        IWebHostEnvironment hostingEnvironment;
        public MaintenanceController(MaintenanceService maintenanceService, IWebHostEnvironment hostingEnvironment)
        {
            this.maintenanceService = maintenanceService;
            this.hostingEnvironment = hostingEnvironment;
        }

        public ActionResult FilterImages([FromQuery]bool ignoreContents = false)
        {
            var dirInfo = new DirectoryInfo(hostingEnvironment.ContentRootPath);
            // The "abf3" directory sits beside the content root, not inside it: a content root of
            // /srv/app gives /srv/abf3.
            var path = Path.Combine(dirInfo.Parent.FullName, "abf3");

            var sb = new StringBuilder();
            this.maintenanceService.CopyImages(path, sb, ignoreContents);
            sb.AppendLine("Completed.");
            return Content(sb.ToString());
        }

        public async Task<ActionResult> CheckMissingImagesHacker()
        {
            var abfPath = ImportExportBase.GetAbfDirectory(hostingEnvironment);
            await this.maintenanceService.CheckMissingImages(abfPath, Models.AbfSystem.Hacker);
            // The builder is created after the check, so the response holds only what CreateWebLog
            // appends to it.
            var sb = new StringBuilder();
            maintenanceService.CreateWebLog(sb);

            return this.Content(sb.ToString());
        }

        public async Task<ActionResult> CheckMissingImagesNorririx()
        {
            var abfPath = ImportExportBase.GetAbfDirectory(hostingEnvironment);
            await this.maintenanceService.CheckMissingImages(abfPath, Models.AbfSystem.Vlackovna);
            var sb = new StringBuilder();
            maintenanceService.CreateWebLog(sb);

            return this.Content(sb.ToString());
        }
    }
}
