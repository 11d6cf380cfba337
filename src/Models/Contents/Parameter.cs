/*
 * Parameter with an ImportId and a Priority one above its base type's.
 */
using Develope.Contents;
namespace GarraRex.Models.Contents
{
    public class Parameter : Develope.WebModules.Models.Parameter
    {
        public override int Priority => base.Priority + 1;

        public string ImportId { get; set; }
    }
}
