/*
 * Keeps email watches that tell a visitor when a product or variant is back in stock. Create
 * stores one watch per email and watched item and keeps its UUID in a cookie keyed by module and
 * item; GetFromCookies reads that cookie back to find the watch, and Remove deletes both the watch
 * and the cookie. Cookies go through the HTTP request or response when one is usable and through
 * JavaScript interop otherwise, and getCookieKey gives all of them the same name. CheckDogs sweeps
 * every watch, mails and deletes those whose item is in stock, and deletes those whose item no
 * longer exists.
 */
using Develope.Contents;
using Develope.Contents.CMS;
using Develope.Helpers;
using Develope.Sites;
using Develope.Web.Config;
using Develope.Web.Services;
using Develope.WebModules.Configs;
using GarraRex.Controllers;
using GarraRex.Models;
using GarraRex.Models.Contents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace GarraRex.Services;

public class WatchDogService
{
    private IHttpContextAccessor contextAccessor;
    private JavascriptService javascriptService;
    private ProductService productService;
    private MessageService messageService;

    public WatchDogService(IHttpContextAccessor contextAccessor, JavascriptService javascriptService, ProductService productService, MessageService messageService)
    {
        this.contextAccessor = contextAccessor;
        this.javascriptService = javascriptService;
        this.productService = productService;
        this.messageService = messageService;
    }

    /// <summary>
    /// Returns the watch whose UUID is in this module and item's cookie, compared
    /// case-insensitively in the site's repository, or null when the cookie is missing or empty.
    /// AsNoTracking leaves the result detached.
    /// </summary>
    public async Task<WatchDog?> GetFromCookies(string? parentUUID, string? siteName = "base", string? moduleKey = "")
    {
        string uuid;
        if (this.contextAccessor?.HttpContext?.Request != null) // nelze přes Jsinterop, protože je to statický web a nevoláme to ze stránky 
            uuid = this.contextAccessor.HttpContext.Request.Cookies[getCookieKey(parentUUID!, moduleKey)]!;
        else
            uuid = await this.javascriptService.GetCookieAsync(getCookieKey(parentUUID!, moduleKey));

        if (!string.IsNullOrEmpty(uuid))
        {
             var site = new Site(siteName).AsActual();
             using (var ctx = RepositoryDbContext.Create(site?.Repository ?? "base"))
             {
                 return ctx.Set<WatchDog>().Where(it => it.UUID.ToLower() == uuid.ToLower()).AsNoTracking()
                     .FirstOrDefault();
             }
         }
         else
             return null;
    }

    /// <summary>
    /// Lowercases both parts so casing never splits a cookie: module "Katalog" and item "ABC-1"
    /// give "wd_katalog_abc-1". A null part becomes empty.
    /// </summary>
    private string getCookieKey(string parentUUID, string? moduleKey)
    {
        return "wd_" + (moduleKey ?? "").ToLower() + "_" + (parentUUID ?? "").ToLower();
    }
    
    /// <summary>
    /// Rejects a blank item or email, then returns any existing watch for the same email and item,
    /// ignoring module and case, without touching cookies. Only a new watch is saved and gets a
    /// 60-day cookie.
    /// </summary>
    public async Task<WatchDog?> Create(string? parentUUID, string email, string url, string? siteName = "base", string? moduleKey = "")
    {
        if (string.IsNullOrWhiteSpace(parentUUID))
            throw new ArgumentException($"'{nameof(parentUUID)}' cannot be null or whitespace.", nameof(parentUUID));

        if (string.IsNullOrWhiteSpace(email))
            throw new ArgumentException($"'{nameof(email)}' cannot be null or whitespace.", nameof(email));

        var site = new Site(siteName ?? "base").AsActual();
        
        using (var ctx = RepositoryDbContext.Create(site?.Repository ?? "base"))
        {
            var wd = ctx.Set<WatchDog>().Where(it => it.Email.ToLower() == email.ToLower() && it.ParentUUID.ToLower() == parentUUID.ToLower())
                .AsNoTracking().FirstOrDefault();

            if (wd == null)
            {
                wd = new WatchDog() { ModuleKey = moduleKey, ParentUUID = parentUUID, Repository = site?.Repository ?? "base", Email = email, Url = url };
                ctx.Save(wd);
                // Response cookies can only be appended before the response has started; after
                // that, the cookie is set through JavaScript.
                if (this.contextAccessor?.HttpContext?.Response is HttpResponse response && !response.HasStarted)
                    this.contextAccessor?.HttpContext?.Response.Cookies.Append(getCookieKey(parentUUID, moduleKey), wd.UUID.ToLower(), new CookieOptions() { Path = "/", MaxAge = TimeSpan.FromDays(60) });
                else
                    await this.javascriptService.SetCookie(getCookieKey(parentUUID, moduleKey), wd.UUID.ToLower(), new CookieOptions()
                    {
                        Path = "/",
                        MaxAge = TimeSpan.FromDays(60)
                    });
            }

            return wd;
        }
    }

    /// <summary>
    /// Deletes the watch found by UUID in its own repository and expires its cookie through
    /// JavaScript with a negative MaxAge. If the record is already gone, nothing happens, and the
    /// cookie is left as it is.
    /// </summary>
    public async Task Remove(WatchDog watchDog)
    {
        using (var ctx = RepositoryDbContext.Create(watchDog.Repository))
        {
            var entity = ctx.Set<WatchDog>().Where( it => it.UUID == watchDog.UUID).FirstOrDefault();
            if (entity != null)
            {
                ctx.Remove(entity);
                ctx.SaveChanges();
                await this.javascriptService.DeleteCookieAsync(getCookieKey(entity.ParentUUID, entity.ModuleKey), new CookieOptions()
                {
                    MaxAge = TimeSpan.FromSeconds(-1)
                });
            }
        }
    }

    public void CheckDogs()
    {
        using (var ctx = RepositoryDbContext.Create())
        {
            // ToList loads every watch first, so removing and saving inside the loop does not
            // disturb the enumeration.
            foreach (var wd in ctx.Set<WatchDog>().ToList())
            {
                bool inStock = false;
                // The parent is tried first as a product, checked with no variant so any variant's
                // stock counts, and then as a variant.
                var product = ctx.Set<Product>().FirstOrDefault(it => it.UUID == wd.ParentUUID);
                if (product != null)
                    inStock = this.productService.IsInStock(product, null);
                else
                {
                    var variant = ctx.Set<ProductVariant>().FirstOrDefault(it => it.UUID == wd.ParentUUID);
                    if (variant != null)
                        inStock = this.productService.IsInStock(null, variant);
                    else
                    {
                       // hlídá se něco, co není product ani product var
                       // vyhodíme to
                       ctx.Remove(wd); ctx.SaveChanges();
                    }
                }

                if (inStock)
                {
                    // pošleme info
                    var config = (new MailConfig() { SiteName = "base", UUID = "Mail.WatchDog" }).AsActual();

                    // Mailing comes before deletion, so a watch is removed only after SendMessage
                    // returns, which gives one notice per watch.
                    this.messageService.SendMessage(config, wd, null);

                    ctx.Remove(wd);
                    ctx.SaveChanges();
                }
            }
        }
    }
}
