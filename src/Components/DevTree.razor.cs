/*
 * Renders a tree through the inherited content renderer and swaps the tree query for one over the
 * site-specific tree entity, which eager-loads its translations on every site except "base".
 */
using Develope.Contents;
using System.Linq;
using Develope.WebModules.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.EntityFrameworkCore;


namespace GarraRex.Components
{

    public class DevTree : Develope.WebModules.Components.DevTree
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.AddContent(0, this.RenderContent<TreeModel>(Model, this.RenderComponent, null));
        }

        protected override IQueryable<Develope.WebModules.Models.Tree> customizeSet(RepositoryDbContext ctx, IQueryable<Develope.WebModules.Models.Tree> dbset, bool forDetail)
        {
            IQueryable<Models.Contents.Tree> source = ctx.Set<Models.Contents.Tree>().AsQueryable();

            // The "base" site skips the Translations join, while every other site loads
            // translations with each tree row.
            if (this.site.Name != "base")
                source = source.Include(it => it.Translations);

            return new DescendantQueryable<Develope.WebModules.Models.Tree, Models.Contents.Tree>(source);
        }
    }
}
