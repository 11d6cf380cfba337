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
    /// <summary>Where a module of a page is rendered.</summary>
    public enum PageZone { Header, Left, Content, Footer }
}

namespace Develope.Web.SmartContents
{
    /// <summary>A content that has its own URL key.</summary>
    public interface IUserKeyContent
    {
        string UserKey { get; }
    }
}

namespace Develope.Web.Mapping
{
    /// <summary>Copies the public properties of one object onto another of the same names.</summary>
    public static class PropertyMapper
    {
        public static TTarget Map<TTarget>(object source, TTarget target)
        {
            if (source == null || target == null) return target;
            foreach (var p in source.GetType().GetProperties())
            {
                var t = typeof(TTarget).GetProperty(p.Name);
                if (t != null && t.CanWrite && p.CanRead && t.PropertyType.IsAssignableFrom(p.PropertyType))
                    t.SetValue(target, p.GetValue(source));
            }
            return target;
        }
    }
}
