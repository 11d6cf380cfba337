// Stand-in for the Develope CMS framework: the front's small shared types (modal buttons, message levels, 404).
using System;

namespace Develope.Web
{
    public enum ModalButtonType { None, Ok, Cancel, Yes, No, Close }

    public enum MessageLevel { Info, Success, Warning, Error }
}

namespace Develope.Exceptions
{
    /// <summary>Thrown by ContextService.NotFound404: the page answers 404 and the module shows the message.</summary>
    public class NotFoundException : Exception
    {
        public NotFoundException(string message) : base(message) { }
    }
}

namespace Develope.Web.Enums
{
    /// <summary>Named by the shop's imports only.</summary>
    public enum PageZone { }
}

namespace Develope.Web.SmartContents
{
    /// <summary>Named by the shop's imports only.</summary>
    public interface IUserKeyContent { }
}

namespace Develope.Web.Mapping
{
    /// <summary>Named by the shop's imports only.</summary>
    public static class PropertyMapper { }
}
