using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Talrotro.FunctionBuilder.UI.ViewModel;

namespace Talrotro.FunctionBuilder.UI.Behaviors
{
    // The token views' counterpart of TextBoxEventBehavior: setting OriginatingToken on the element
    // that shows a token attaches that token's TokenEventHandler to it.
    public class TokenEventBehavior
    {
        private static readonly object StaticSyncObject = new object();

        /// <summary>
        /// One handler per token view model, keyed by its UniqueIdentifier, so a token whose
        /// element is rebuilt reuses the same handler.
        /// </summary>
        private static readonly Dictionary<Guid, TokenEventHandler> VmCurrentEventHandler =
            new Dictionary<Guid, TokenEventHandler>();

        public static readonly DependencyProperty OriginatingTokenProperty =
            DependencyProperty.RegisterAttached(
                "OriginatingToken",
                typeof(FbTokenViewModel),
                typeof(TokenEventBehavior),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OriginatingTokenPropertyChanged));

        /// <summary>
        /// Detaches every cached handler before emptying the cache.
        /// </summary>
        public static void ClearEventHandlerCache()
        {
            lock (StaticSyncObject)
            {
                VmCurrentEventHandler.Values.ToList().ForEach(eh => eh.Detach());
                VmCurrentEventHandler.Clear();
            }
        }

        public static void SetOriginatingToken(UIElement element, FbTokenViewModel value)
        {
            element.SetValue(OriginatingTokenProperty, value);
        }

        public static FbTokenViewModel GetOriginatingToken(UIElement element)
        {
            return (FbTokenViewModel)element.GetValue(OriginatingTokenProperty);
        }

        /// <summary>
        /// The element of a token whose view model is selected, or null.
        /// </summary>
        internal static UIElement GetSelectedElement()
        {
            lock (StaticSyncObject)
            {
                return VmCurrentEventHandler.Values.FirstOrDefault(eh => eh.Vm != null && eh.Vm.IsSelected)?.Element;
            }
        }

        private static void OriginatingTokenPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as UIElement;
            if (element == null)
            {
                throw new InvalidOperationException("A TokenEventBehavior should be attached to a UIElement");
            }

            // A null token attaches nothing.
            var originatingToken = GetOriginatingToken(element);
            if (originatingToken != null)
            {
                lock (StaticSyncObject)
                {
                    TokenEventHandler eh;
                    if (VmCurrentEventHandler.TryGetValue(originatingToken.UniqueIdentifier, out eh))
                    {
                        eh.Detach();
                    }
                    else
                    {
                        eh = new TokenEventHandler();
                        VmCurrentEventHandler.Add(originatingToken.UniqueIdentifier, eh);
                    }

                    eh.Attach(element, originatingToken);
                }
            }
        }
    }
}
