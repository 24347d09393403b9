/*
 * Wires a TextBox to a text-token view model through attached properties, keeping one
 * TextBoxEventHandler per view model. Setting OriginatingToken raises a change callback. The
 * callback looks up a handler by the token's UniqueIdentifier in a static dictionary, detaches it
 * from whatever box it served, and attaches it to the new element. When no handler is found, it
 * creates and stores a fresh one. WidthIncrement is read back by the handler when it sizes the
 * box, and ClearEventHandlerCache detaches every cached handler and empties the dictionary so
 * later assignments start over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Talrotro.FunctionBuilder.UI.ViewModel;

namespace Talrotro.FunctionBuilder.UI.Behaviors
{
    // this is a container to hold the static properties and update logic for
    // the textbox attached behavior. any UIElement can attach these properties
    // and when the attachment happens, we will try to update the event handler
    public class TextBoxEventBehavior
    {
        /// <summary>
        /// Guards VmCurrentEventHandler, which every element using the behavior shares; both the
        /// attach path and ClearEventHandlerCache lock on it.
        /// </summary>
        private static readonly object StaticSyncObject = new object();

        /// <summary>
        /// Keyed by the view model's UniqueIdentifier, so a token rebound to another TextBox reuses
        /// its handler instead of leaving a second handler subscribed to the same view model.
        /// </summary>
        private static readonly Dictionary<Guid, TextBoxEventHandler> VmCurrentEventHandler =
            new Dictionary<Guid, TextBoxEventHandler>();

        /// <summary>
        /// The only property here with a change callback, so assigning a token is what triggers
        /// attachment; WPF raises the callback only when the value actually changes, so setting the
        /// same token again does nothing.
        /// </summary>
        public static readonly DependencyProperty OriginatingTokenProperty =
            DependencyProperty.RegisterAttached(
                "OriginatingToken",
                typeof(FbTokenViewModel),
                typeof(TextBoxEventBehavior),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OriginatingTokenPropertyChanged));

        /// <summary>
        /// Extra width added when the box grows to fit its text; the default 0 leaves the width
        /// alone because AdjustTextBoxWidth acts only on a positive value.
        /// </summary>
        public static readonly DependencyProperty WidthIncrementProperty =
            DependencyProperty.RegisterAttached(
                "WidthIncrement",
                typeof(double),
                typeof(TextBoxEventBehavior),
                new PropertyMetadata(default(double)));

        public static readonly DependencyProperty TextBoxEventHandlerProperty =
            DependencyProperty.RegisterAttached(
                "TextBoxEventHandler",
                typeof(TextBoxEventHandler),
                typeof(TextBoxEventBehavior),
                new PropertyMetadata(null));

        public static readonly DependencyProperty MyTextBoxProperty =
            DependencyProperty.RegisterAttached(
                "MyTextBox",
                typeof(TextBox),
                typeof(TextBoxEventBehavior),
                new PropertyMetadata(null));

        public static void ClearEventHandlerCache()
        {
            lock (StaticSyncObject)
            {
                // need to detach event handlers in order to remove weak event handlers for textboxes being disposed
                VmCurrentEventHandler.Values.ToList().ForEach(eh => eh.Detach());
                // After clearing, the next token assignment for any view model creates a new
                // handler.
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

        public static void SetWidthIncrement(TextBox textBox, double value)
        {
            textBox.SetValue(WidthIncrementProperty, value);
        }

        public static double GetWidthIncrement(TextBox textBox)
        {
            return (double)textBox.GetValue(WidthIncrementProperty);
        }

        public static void SetTextBoxEventHandler(UIElement element, TextBoxEventHandler value)
        {
            element.SetValue(TextBoxEventHandlerProperty, value);
        }

        public static TextBoxEventHandler GetTextBoxEventHandler(UIElement element)
        {
            return (TextBoxEventHandler)element.GetValue(TextBoxEventHandlerProperty);
        }

        public static void SetMyTextBox(UIElement element, TextBox value)
        {
            element.SetValue(MyTextBoxProperty, value);
        }

        public static TextBox GetMyTextBox(UIElement element)
        {
            return (TextBox)element.GetValue(MyTextBoxProperty);
        }

        private static void OriginatingTokenPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AttachTextBoxEventHandler(d);
        }

        private static void AttachTextBoxEventHandler(DependencyObject d)
        {
            var element = d as UIElement;

            if (element != null)
            {
                // An element that already has a Uid keeps it; only a blank one is replaced with a
                // new Guid string.
                if (string.IsNullOrWhiteSpace(element.Uid))
                {
                    element.Uid = Guid.NewGuid().ToString();
                }

                // gather up some info
                var originatingToken = GetOriginatingToken(element) as FbTextTokenViewModel;
                
                // A null token or one that is not an FbTextTokenViewModel is ignored, leaving any
                // handler already attached to this element as it is.
                if (originatingToken != null)
                {
                    lock (StaticSyncObject)
                    {
                        TextBoxEventHandler eh;
                        if (VmCurrentEventHandler.TryGetValue(originatingToken.UniqueIdentifier, out eh))
                        {
                            // Detach comes first because Attach sets Vm before it releases, so
                            // Attach's own release would unsubscribe only from the incoming view
                            // model and not from the one the handler held.
                            eh.Detach();
                        }
                        else
                        {
                            eh = new TextBoxEventHandler();
                            VmCurrentEventHandler.Add(originatingToken.UniqueIdentifier, eh);
                        }

                        // The element must be a TextBox; for any other UIElement the cast throws
                        // InvalidCastException.
                        eh.Attach((TextBox)element, originatingToken);
                    }
                }
            }
            else
            {
                // Reached when the property is set on a DependencyObject that is not a UIElement.
                throw new InvalidOperationException("A TextBoxEventBehavior should be attched to a UIElement");
            }
        }
    }
}
