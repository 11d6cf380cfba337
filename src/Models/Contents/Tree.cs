/*
 * Tree node with an ImportId and a list of language translations linked by ObjectUUID, used to
 * implement ITranslatedContent.
 */
using Develope.Contents;
using Develope.Core;
using Develope.Shop.Models;
using Develope.Web.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;

#nullable disable

namespace GarraRex.Models.Contents
{
    public class Tree : Develope.WebModules.Models.Tree, ITranslatedContent
    {
        public override int Priority => base.Priority + 1;
        public virtual string ImportId { get; set; }

        [ForeignKey("ObjectUUID", IsSingle = false)]
        public List<Develope.Web.Models.LangTranslation> Translations { get; set; }
    }
}
