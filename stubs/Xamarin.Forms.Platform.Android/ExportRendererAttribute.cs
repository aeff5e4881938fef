// Stand-in for Xamarin.Forms.ExportRendererAttribute of the Android platform: names the renderer of an
// element type; Forms.Init registers it with Xamarin.Forms' Registrar.
using System;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        /// <param name="handler">The Forms element type.</param>
        /// <param name="target">Its renderer type.</param>
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}
