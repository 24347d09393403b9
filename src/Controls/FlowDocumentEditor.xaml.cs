/*
 * Shows an ObservableCollection<object> as a single paragraph in RichTextBox and reports selection
 * and text changes back out. Whenever DocumentContent is replaced or its collection raises
 * CollectionChanged, DocumentContentChanged builds a whole new FlowDocument from it. Strings
 * become Runs, while UIElements and elements produced by the mapper become InlineUIContainers.
 * InsertContentElementAtCursor splits the Run under the caret and edits both the visible inlines
 * and DocumentContent so they keep the same order. Selection changes are matched against the
 * inline containers and sent out through UiElementSelectedEvent and UiElementSelectedCommand, and
 * text changes go out through TextChangedEvent and TextChangedCommand.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Talrotro.FunctionBuilder.Common.ExtensionMethods;
using Talrotro.FunctionBuilder.UI.Controls.Interfaces;

namespace Talrotro.FunctionBuilder.UI.Controls
{
    public partial class FlowDocumentEditor
    {
        /// <summary>
        /// Registered with a change callback, so replacing the collection moves the
        /// CollectionChanged subscription and rebuilds the document. The default is null, so
        /// nothing is shown until a collection is set.
        /// </summary>
        public static readonly DependencyProperty DocumentContentProperty =
            DependencyProperty.Register("DocumentContent", typeof(ObservableCollection<object>), typeof(FlowDocumentEditor),
                new PropertyMetadata
                {
                    DefaultValue = null,
                    PropertyChangedCallback = DocumentContentPropertyChanged
                });

        /// <summary>
        /// Executed with one of three values: the data context of a selected element, the inserted
        /// content item after InsertContentElementAtCursor, or null when the selection is not on
        /// exactly one element.
        /// </summary>
        public static readonly DependencyProperty UiElementSelectedCommandProperty =
            DependencyProperty.Register("UiElementSelectedCommand", typeof (ICommand), typeof (FlowDocumentEditor),
                new PropertyMetadata(null));

        /// <summary>
        /// Executed with a null parameter on every RichTextBox text change.
        /// </summary>
        public static readonly DependencyProperty TextChangedCommandProperty =
            DependencyProperty.Register("TextChangedCommand", typeof(ICommand), typeof(FlowDocumentEditor),
                new PropertyMetadata(null));

        /// <summary>
        /// True only while DocumentContentChanged(content) builds a new document; CollectionChanged
        /// notifications that arrive during that time are ignored.
        /// </summary>
        private bool _inhibitUpdates;

        public FlowDocumentEditor()
        {
            this.InitializeComponent();

            // The handlers are attached after InitializeComponent because RichTextBox is the named
            // element it creates, and before that call the field is null.
            RichTextBox.SelectionChanged += RichTextBoxOnSelectionChanged;
            RichTextBox.TextChanged += RichTextBoxOnTextChanged;
        }

        /// <summary>
        /// Turns content items that are neither strings nor UIElements into elements. When it is
        /// null, such items are left out of the document and InsertContentElementAtCursor does
        /// nothing.
        /// </summary>
        public IContentToUiElementMapper ContentToUiElementMapper { get; set; }

        static void DocumentContentPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            FlowDocumentEditor editor = dependencyObject as FlowDocumentEditor;
            if (editor != null)
            {
                // remove event handler for old collection values
                var oldCollection = dependencyPropertyChangedEventArgs.OldValue as ObservableCollection<object>;
                if (oldCollection != null)
                {
                    // Unsubscribing keeps a replaced collection from rebuilding this editor when
                    // it changes later.
                    oldCollection.CollectionChanged -= editor.DocumentContentChanged;
                }

                // add event handler for new collection values
                var newCollection = dependencyPropertyChangedEventArgs.NewValue as ObservableCollection<object>;
                if (newCollection != null)
                {
                    newCollection.CollectionChanged += editor.DocumentContentChanged;
                    // The new collection is shown at once rather than on its next change. When the
                    // new value is null, the old document stays on screen.
                    editor.DocumentContentChanged(newCollection);
                }
            }
        }

        void DocumentContentChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            var sendingCollection = sender as ObservableCollection<object>;

            // Any change, whatever its action, leads to a full rebuild from the sending collection
            // rather than an incremental edit.
            if (!_inhibitUpdates && sendingCollection != null)
            {
                DocumentContentChanged(sendingCollection);
            }
        }

        void DocumentContentChanged(ObservableCollection<object> content)
        {
            _inhibitUpdates = true;

            // A fresh FlowDocument with one Paragraph is built every time, so the caret, the
            // selection and any typed text not held in content are replaced by what the collection
            // contains.
            var flowDocument = new FlowDocument();
            var paragraph = new Paragraph();
            flowDocument.Blocks.Add(paragraph);

            InlineCollection inlineCollection = paragraph.Inlines;
            content.ForEach(o =>
            {
                // Items are tried as a string, then as a UIElement, then through the mapper. An
                // item that fits none of these is not shown but stays in the collection; for
                // example ["a + ", element, 3] gives a Run, a container, and whatever the mapper
                // returns for 3.
                string s = o as string;
                if (s != null)
                {
                    // Every inline is centred on the line's baseline, so text and embedded
                    // elements line up vertically.
                    inlineCollection.Add(new Run(s) { BaselineAlignment = BaselineAlignment.Center });
                }
                else
                {
                    UIElement ue = o as UIElement;
                    if (ue != null)
                    {
                        inlineCollection.Add(new InlineUIContainer(ue) { BaselineAlignment = BaselineAlignment.Center });
                    }
                    else
                    {
                        if (ContentToUiElementMapper != null)
                        {
                            ue = ContentToUiElementMapper.GetUiElement(o);
                            if (ue != null)
                            {
                                inlineCollection.Add(new InlineUIContainer(ue) { BaselineAlignment = BaselineAlignment.Center });
                            }
                        }
                    }
                }
            });

            RichTextBox.Document = flowDocument;

            _inhibitUpdates = false;
        }

        public ObservableCollection<object> DocumentContent
        {
            get { return (ObservableCollection<object>)GetValue(DocumentContentProperty); }
            set { SetValue(DocumentContentProperty, value); }
        }

        public ICommand UiElementSelectedCommand
        {
            get { return (ICommand)GetValue(UiElementSelectedCommandProperty); }
            set { SetValue(UiElementSelectedCommandProperty, value); }
        }

        public ICommand TextChangedCommand
        {
            get { return (ICommand)GetValue(TextChangedCommandProperty); }
            set { SetValue(TextChangedCommandProperty, value); }
        }

        public event EventHandler<UiElementSelectedEventArgs> UiElementSelectedEvent;
        public event EventHandler<EventArgs> TextChangedEvent;

        /// <summary>
        /// Places the element for contentElement at the selection start, which must lie inside or
        /// at either end of a Run whose text is also an entry of DocumentContent. In any other
        /// case, including a null mapper or a null mapped element, nothing changes.
        /// </summary>
        public void InsertContentElementAtCursor(object contentElement)
        {
            if (ContentToUiElementMapper != null)
            {
                var uiElement = ContentToUiElementMapper.GetUiElement(contentElement);
                if (uiElement != null)
                {
                    if (RichTextBox.Selection != null)
                    {
                        var inlineCollection = GetInlines();
                        if (inlineCollection != null)
                        {
                            TextPointer tp = RichTextBox.Selection.Start;
                            // The first Run whose range contains the caret is chosen. The second
                            // test also accepts a caret exactly at the run's start or end, since
                            // both bounds are inclusive.
                            var run = inlineCollection.OfType<Run>().FirstOrDefault(r =>
                            {
                                var tr = new TextRange(r.ContentStart, r.ContentEnd);
                                if (tr.Contains(tp))
                                {
                                    return true;
                                }

                                TextPointer s = r.ContentStart;
                                TextPointer e = r.ContentEnd;
                                if (tp.CompareTo(s) >= 0 && tp.CompareTo(e) <= 0)
                                {
                                    return true;
                                }

                                return false;
                            });
                            if (run != null)
                            {
                                // IndexOf compares strings by value, so if several entries equal
                                // the run's text, the first of them is the one split.
                                int idx = this.DocumentContent.IndexOf(run.Text);
                                if (idx >= 0)
                                {
                                    // Example: the run "abcd" with the caret after "ab" gives
                                    // preContent "ab" and postContent "cd"; a caret at the run's
                                    // start gives an empty preContent.
                                    TextRange preTr = new TextRange(run.ContentStart, tp);
                                    TextRange postTr = new TextRange(tp, run.ContentEnd);
                                    string preContent = preTr.Text;
                                    string postContent = postTr.Text;

                                    Run preRun = new Run(preContent) { BaselineAlignment = BaselineAlignment.Center };
                                    Run postRun = new Run(postContent) { BaselineAlignment = BaselineAlignment.Center };
                                    // After these three inserts the inlines read pre, element,
                                    // run, post. Removing the run leaves pre, element, post, the
                                    // same order written into DocumentContent below.
                                    inlineCollection.InsertBefore(run, preRun);
                                    inlineCollection.InsertAfter(run, postRun);
                                    inlineCollection.InsertBefore(run, new InlineUIContainer(uiElement) { BaselineAlignment = BaselineAlignment.Center });
                                    inlineCollection.Remove(run);

                                    // The inserts are ordered so idx still points to the old
                                    // string; [..., old, ...] becomes [..., pre, element, old,
                                    // post, ...] and then the old string is removed by index.
                                    DocumentContent.Insert(idx + 1, postContent);
                                    // Each of these four changes raises CollectionChanged while
                                    // _inhibitUpdates is false, so the document is rebuilt from
                                    // DocumentContent after each one.
                                    DocumentContent.Insert(idx, preContent);
                                    DocumentContent.Insert(idx + 1, contentElement);
                                    DocumentContent.RemoveAt(idx + 2);

                                    // The command receives the content item itself rather than the
                                    // element created for it.
                                    if (this.UiElementSelectedCommand != null)
                                    {
                                        this.UiElementSelectedCommand.Execute(contentElement);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The event is raised before the command on every text change.
        /// </summary>
        void RichTextBoxOnTextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
        {
            if (TextChangedEvent != null)
                TextChangedEvent(this, EventArgs.Empty);

            if (TextChangedCommand != null)
                TextChangedCommand.Execute(null);
        }

        /// <summary>
        /// Reports the element when the selection spans exactly one InlineUIContainer; otherwise it
        /// sends null to UiElementSelectedCommand.
        /// </summary>
        void RichTextBoxOnSelectionChanged(object sender, RoutedEventArgs routedEventArgs)
        {
            bool located = false;
            InlineCollection inlines = GetInlines();

            if (inlines != null)
            {
                InlineUIContainer iuic = null;
                // A container matches when the inline before it ends at the selection start and
                // the one after it starts at the selection end. A container first or last in the
                // paragraph lacks a neighbour on one side and never matches, and if several match,
                // the last one in order is kept.
                inlines.OfType<InlineUIContainer>().ToList().ForEach(iuc =>
                {
                    if (iuc.PreviousInline != null && iuc.NextInline != null &&
                        iuc.PreviousInline.ContentEnd.CompareTo(RichTextBox.Selection.Start) == 0 &&
                        iuc.NextInline.ContentStart.CompareTo(RichTextBox.Selection.End) == 0)
                    {
                        iuic = iuc;
                    }
                });

                if (iuic != null)
                {
                    if (iuic.Child != null)
                    {
                        UIElement element = iuic.Child;

                        if (UiElementSelectedEvent != null)
                            UiElementSelectedEvent(this, new UiElementSelectedEventArgs {Element = element});

                        // located is set only when the command gets a data context. A selected
                        // child that is not a FrameworkElement still raises the event, but the
                        // command then receives null.
                        FrameworkElement fe = element as FrameworkElement;
                        if (fe != null && this.UiElementSelectedCommand != null)
                        {
                            located = true;
                            this.UiElementSelectedCommand.Execute(fe.DataContext);
                        }
                    }
                }
            }

            if (!located && UiElementSelectedCommand != null)
            {
                this.UiElementSelectedCommand.Execute(null);
            }
        }

        /// <summary>
        /// Reads only the first block, which matches the single Paragraph that
        /// DocumentContentChanged builds. Returns null when there is no document or that block is
        /// not a Paragraph.
        /// </summary>
        InlineCollection GetInlines()
        {
            FlowDocument fd = RichTextBox.Document;
            if (fd != null)
            {
                Paragraph p = fd.Blocks.FirstBlock as Paragraph;
                if (p != null)
                {
                    return p.Inlines;
                }
            }
            return null;
        }
    }
}
