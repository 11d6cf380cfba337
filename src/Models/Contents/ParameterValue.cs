/*
 * Parameter value whose Priority is one above its base type's.
 */
using Develope.Contents;
namespace GarraRex.Models.Contents
{
    public class ParameterValue : Develope.WebModules.Models.ParameterValue
    {
        public override int Priority => base.Priority + 1;
    }
}
