/*
 * Hosts a single-paragraph rich text editor for one predicate token and relays its text and caret
 * position to a controller that it resolves lazily from the view model's container. The view model
 * is whatever DataContext holds when it is an FbTextTokenViewModel, and most work is skipped
 * without one. Loaded subscribes to selection, key and aggregator events, and Unloaded undoes them
 * and disposes the controller. Selection changes pass the current text and caret index to the
 * controller, while Enter, Alt+Enter and Escape go out as synchronous user actions through the
 * event aggregator.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Talrotro.FunctionBuilder.Common.ExtensionMethods;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.Helpers;
using Talrotro.FunctionBuilder.UI.UserInput;
using Talrotro.FunctionBuilder.UI.ViewModel;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;
using Talrotro.Util;
using Microsoft.Practices.Prism.Events;
using Unity;

namespace Talrotro.FunctionBuilder.UI.Controls.BChain
{
	public class BChainPredicateTextEditor : RichTextBox
	{
		#region Fields and Properties

		public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(BChainPredicateTextEditor), new PropertyMetadata(null, TextPropertyChanged));
		public static readonly DependencyProperty EventAggregatorProperty = DependencyProperty.Register("EventAggregator", typeof(IEventAggregator), typeof(BChainPredicateTextEditor), new PropertyMetadata(null));

		/// <summary>
		/// Created on first use by GetController and discarded on unload, so a later load resolves
		/// a fresh instance.
		/// </summary>
		private BChainPredicateTextEditorController _controller;
		/// <summary>
		/// Stops a repeated Loaded from subscribing every handler a second time while already
		/// attached.
		/// </summary>
		private bool _isLoaded;
		private SubscriptionToken _subscriptionTokenPredicateElementAutocompleteEvent;
		private SubscriptionToken _subscriptionTokenCurrentElementRegainFocusEvent;
		/// <summary>
		/// Keeps the view model's RequestFocusEvent from gaining a duplicate handler; it is cleared
		/// on detach so that the next load can subscribe again.
		/// </summary>
		private bool _haveAttachedRequestFocusEvent;
		private readonly object _syncObject = new object();

		public string Text
		{
			get => (string)GetValue(TextProperty);
			set => SetValue(TextProperty, value);
		}

		public IEventAggregator EventAggregator
		{
			get => (IEventAggregator)GetValue(EventAggregatorProperty);
			set => SetValue(EventAggregatorProperty, value);
		}

		#endregion


		#region Constructor

		public BChainPredicateTextEditor()
		{
			AcceptsReturn = false;

			Initialized += OnInitialized;
			Loaded += OnLoaded;
			Unloaded += OnUnloaded;
		}

		#endregion


		#region Public Methods

		/// <summary>
		/// Replaces the whole document with the supplied block, then places the caret, treating a
		/// negative index as 0. The caret is moved only if the new content has at least one
		/// insertion position.
		/// </summary>
		public void ApplyDocumentContent(BChainPredicateDocumentContent content)
		{
			Document.Blocks.Clear();
			Document.Blocks.Add(content.Content);

			var caretIndex = content.CaretIndex < 0 ? 0 : content.CaretIndex;

			if (Document.ContentStart.GetNextInsertionPosition(LogicalDirection.Forward) != null)
			{
				CaretPosition = GetCaretPosition(caretIndex);
			}
		}

		/// <summary>
		/// The caret index is the text length from the document start to the caret's forward
		/// insertion position. caretIndex is passed by reference, so RemoveControlCharacters can
		/// change it together with the text.
		/// </summary>
		public void GetTextAndCaretIndex(out string text, out int caretIndex)
		{
			var textRange = new TextRange(Document.ContentStart, Document.ContentEnd);

			var caretEndTp = CaretPosition.GetInsertionPosition(LogicalDirection.Forward);
			var caretRange = new TextRange(Document.ContentStart, caretEndTp);

			text = textRange.Text;
			caretIndex = caretRange.Text.Length;

			text = text.RemoveControlCharacters(ref caretIndex);
		}

		/// <summary>
		/// Returns marker strings instead of null, so the result can go straight into a log line.
		/// </summary>
		public string GetVmText()
		{
			return HasVm ? GetVm().Text ?? "<NULL>" : "<NOVM>";
		}

		#endregion


		#region Dependency Property Events

		/// <summary>
		/// A new non-null Text is sent to the controller with the caret at its end: for "abc", the
		/// caret index is 3. A null new value is ignored.
		/// </summary>
		private static void TextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
		{
			var thisControl = d as BChainPredicateTextEditor;
			var text = args.NewValue as string;
			if (thisControl != null && text != null)
			{
				thisControl.GetController().CaretIndexChanged(text, text.Length);
			}
		}

		#endregion


		#region Events

		private void OnInitialized(object sender, EventArgs eventArgs)
		{
			Document = new FlowDocument(new Paragraph(new Run(string.Empty)));
		}

		private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
		{
			if (!_isLoaded)
			{
				AttachEventHandlers();
			}

			_isLoaded = true;
		}

		private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
		{
			if (GetController() != null)
			{
				GetController().Dispose();
				_controller = null;
			}

			DetachEventHandlers();
			_isLoaded = false;
		}

		private void OnSelectionChanged(object sender, RoutedEventArgs routedEventArgs)
		{
			if (!HasVm)
				return;

			CallController();
		}

		private void OnKeyDown(object sender, KeyEventArgs keyEventArgs)
		{

		}

		/// <summary>
		/// Keys are caught in the preview phase and marked handled so that the RichTextBox does not
		/// also move the caret, insert a tab or process Enter itself.
		/// </summary>
		private void OnPreviewKeyDown(object sender, KeyEventArgs keyEventArgs)
		{
			var keyChordParts = KeyboardDeviceHelper.GetKeyChordParts(keyEventArgs.KeyboardDevice);

			switch (keyEventArgs.Key)
			{
				case Key.Up:
					keyEventArgs.Handled = true;
					GetController().UserAction(PredicateElementUserActionEnum.Up);
					break;

				case Key.Down:
					keyEventArgs.Handled = true;
					GetController().UserAction(PredicateElementUserActionEnum.Down);
					break;

				// Tab is marked handled only in the two branches below. With any other modifier
				// chord, the event goes on to default handling.
				case Key.Tab:
					if (keyChordParts.HasFlag(KeyChordPartEnum.None))
					{
						keyEventArgs.Handled = true;
						GetController().UserAction(PredicateElementUserActionEnum.AcceptAutocomplete);
					}
					else if (keyChordParts.HasFlag(KeyChordPartEnum.Shift))
					{
						keyEventArgs.Handled = true;
						GetController().UserAction(PredicateElementUserActionEnum.ShiftTab);
					}
					break;

				// With Alt held WPF reports Key.System, so Alt+Enter is caught by its SystemKey.
				case Key.Return:
				case Key.System when keyEventArgs.SystemKey == Key.Return:
					keyEventArgs.Handled = true;
					// The same key sends AddChainElement when Alt is held and Enter otherwise.
					SendUserAction(KeyboardDeviceHelper.IsAlt(keyEventArgs.KeyboardDevice) ? UserActionEnum.AddChainElement : UserActionEnum.Enter);
					break;

				case Key.Escape:
					keyEventArgs.Handled = true;
					SendUserAction(UserActionEnum.Escape);
					break;

				default:
					break;
			}
		}

		private void RequestFocusEvent(object sender, EventArgs eventArgs)
		{
			RequestFocusIfIsRequestingFocus();
		}

		#endregion


		#region Other

		private void AttachEventHandlers()
		{
			SelectionChanged += OnSelectionChanged;
			KeyDown += OnKeyDown;
			PreviewKeyDown += OnPreviewKeyDown;

			// The tokens are kept so that DetachEventHandlers can dispose them. The autocomplete
			// subscription binds to the controller that exists at this moment.
			_subscriptionTokenPredicateElementAutocompleteEvent = EventAggregator.GetEvent<PredicateElementAutocompleteEvent>().Subscribe(GetController().HandlePredicateElementAutocompleteEvent);
			_subscriptionTokenCurrentElementRegainFocusEvent = EventAggregator.GetEvent<CurrentElementRegainFocusEvent>().Subscribe(o => CurrentElementRegainFocus());

			if (HasVm && !_haveAttachedRequestFocusEvent)
			{
				GetVm().RequestFocusEvent += RequestFocusEvent;
				_haveAttachedRequestFocusEvent = true;

				// Called once right away, so a view model that is already flagged for focus gets
				// it without waiting for its next event.
				RequestFocusIfIsRequestingFocus();
			}
		}

		private void DetachEventHandlers()
		{
			SelectionChanged -= OnSelectionChanged;
			KeyDown -= OnKeyDown;
			PreviewKeyDown -= OnPreviewKeyDown;

			_subscriptionTokenPredicateElementAutocompleteEvent?.Dispose();
			_subscriptionTokenPredicateElementAutocompleteEvent = null;
			_subscriptionTokenCurrentElementRegainFocusEvent?.Dispose();
			_subscriptionTokenCurrentElementRegainFocusEvent = null;

			if (HasVm)
			{
				GetVm().RequestFocusEvent -= RequestFocusEvent;
				_haveAttachedRequestFocusEvent = false;
			}
		}

		private void CurrentElementRegainFocus()
		{
			RequestFocusIfIsRequestingFocus();
		}

		/// <summary>
		/// Focuses only when the view model asks for focus and the editor lacks keyboard focus,
		/// putting the caret at the end of the document first. Exceptions are logged and not
		/// rethrown.
		/// </summary>
		private void RequestFocusIfIsRequestingFocus()
		{
			try
			{
				if (HasVm && GetVm().IsFocus && !this.IsKeyboardFocused)
				{
					CaretPosition = CaretPosition.DocumentEnd;
					Focus();
				}
			}
			catch (Exception ex)
			{
				DebugAndLogException("error in BChainPredicateTextEditor: ", ex);
			}
		}

		/// <summary>
		/// Steps caretIndex + 1 insertion positions forward from ContentStart. For index 0, one
		/// step lands on the first insertion position inside the run, and index 2 lands on the
		/// third. If the document ends first, the result is null.
		/// </summary>
		private TextPointer GetCaretPosition(int caretIndex)
		{
			var caretPosition = Document.ContentStart;
			for (var i = 0; (i <= caretIndex) && (caretPosition != null); caretPosition = caretPosition.GetNextInsertionPosition(LogicalDirection.Forward), i++) { }

			return caretPosition;
		}

		private void CallController()
		{
			string text;
			int caretIndex;
			GetTextAndCaretIndex(out text, out caretIndex);
			GetController().CaretIndexChanged(text, caretIndex);
		}

		/// <summary>
		/// Resolution happens inside a lock with a second null check, and only when a view model
		/// exists, so it can return null. SetView is called on every access, so the controller
		/// always points back at this editor.
		/// </summary>
		private BChainPredicateTextEditorController GetController()
		{

			if (_controller == null)
			{
				lock (_syncObject)
				{
					if (_controller == null && HasVm)
					{
						_controller = GetVm().Container.Resolve<BChainPredicateTextEditorController>();
					}
				}
			}

			_controller?.SetView(this);

			return _controller;
		}

		#endregion


		#region UserInput

		public void SendUserAction(UserActionEnum userAction)
		{
			string text;
			int caretIndex;
			GetTextAndCaretIndex(out text, out caretIndex);

			// OriginatingToken is null when DataContext is not an IFbTokenViewModel.
			var userActionData = new UserActionData
			{
				UserAction = userAction,
				OriginatingToken = DataContext as IFbTokenViewModel,
				Text = text
			};

			UserActionSender.SendUserActionSynchronous(EventAggregator, userActionData);
		}

		#endregion


		#region Debug + Logging

		private void DebugAndLogInfo(string s)
		{
			if (HasVm)
			{
				GetVm().Logger.GetLogger(this).Info(s);
			}
		}

		private void DebugAndLogException(string s, Exception ex)
		{
			if(HasVm)
			{
				GetVm().Logger.GetLogger(this).ErrorException(s, ex);
			}
		}

		#endregion


		#region Helpers

		/// <summary>
		/// True only when DataContext is an FbTextTokenViewModel; any other DataContext counts as
		/// having no view model.
		/// </summary>
		private bool HasVm => GetVm() != null;

		public FbTextTokenViewModel GetVm()
		{
			return DataContext as FbTextTokenViewModel;
		}

		#endregion
	}
}
