// Stand-in for Xamarin.Forms' Android renderers: ExportRenderer and ViewRenderer, created for their element when it shows.
using System;
using Android.Content;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    /// <summary>Names the renderer that draws a Forms element on Android.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement newElement)
        {
            NewElement = newElement;
        }

        public TElement NewElement { get; }
    }

    /// <summary>What the console screen knows of a renderer: it hands it the element it draws.</summary>
    internal interface IElementRenderer
    {
        void SetElement(VisualElement element);

        object NativeControl { get; }
    }

    /// <summary>Draws a Forms view with a native (Android) view.</summary>
    public abstract class ViewRenderer<TView, TNativeView> : global::Android.Views.View, IElementRenderer
        where TView : View
        where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }

        protected void SetNativeControl(TNativeView control) => Control = control;

        object IElementRenderer.NativeControl => Control;

        void IElementRenderer.SetElement(VisualElement element) => OnElementChanged(new ElementChangedEventArgs<TView>((TView)element));
    }
}
