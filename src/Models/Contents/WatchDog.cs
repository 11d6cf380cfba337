/*
 * Content record in the "base" repository holding an email, description, module key and URL for a
 * watch entry.
 */
using Develope.Contents;

#nullable disable

namespace GarraRex.Models.Contents
{
    public class WatchDog : ContentBase
    {
        public override int Priority => 2;

        public WatchDog()
            : base("WatchDog")
        {
            Repository = "base";
        }

        public virtual string Email { get; set; }

        public virtual string Description { get; set; }

        public virtual string ModuleKey { get; set; }

        public virtual string Url { get; set; }
    }
}
