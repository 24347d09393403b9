/*
 * Holds the state of the hint pane. Hint text arrives in one of two ways: as a string published
 * through ShowHintDirectEvent on the event aggregator, or from SetFromContext. Each change of text
 * is parsed as Markout and rendered into WPF inlines, which are kept in MarkupInlines.
 * SetFromContext also copies mode flags from the context and takes help ids and a tooltip from the
 * parameter metadata or, when there is none, from the function metadata. The two commands do no
 * work themselves; they send user actions through UserActionSender on the same aggregator. The
 * parser and renderer are resolved from the injected Unity container on first use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Talrotro.FunctionBuilder.UI.Events;
using Markout.Input.Parser;
using Markout.Output.Inlines;
using Markout.Common.DataModel.Elements;
using Microsoft.Practices.Prism.Events;
using Unity;
using Unity.Resolution;
using Talrotro.FunctionBuilder.UI.UserInput;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.Common.Enumerations;
using System.Collections.ObjectModel;
using System.Windows.Documents;
using Talrotro.FunctionBuilder.Common;
using Talrotro.FunctionBuilder.Common.Logging;
using Talrotro.FunctionBuilder.Services.Preferences;
using Talrotro.FunctionBuilder.UI.Hintage;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;
using Microsoft.Practices.Prism.Commands;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
	public class HintViewModel : BaseViewModel, IHintViewModel
	{
		private string _hintText;

		/// <summary>
		/// Lazy because Container is filled by Unity property injection after the constructor has
		/// run. The first HintText change, which is what first touches this value, must therefore
		/// come after Container is set.
		/// </summary>
		private readonly Lazy<MarkoutParser> _markoutParser;

		private readonly Lazy<MarkoutRenderer> _markoutRenderer;

		private IEventAggregator _eventAggregator;

		/// <summary>
		/// Set by SubscribeEvents. UnsubscribeEvents disposes it and sets it back to null.
		/// </summary>
		private SubscriptionToken showHintDirectEventSubscriptionToken;

		private DelegateCommand _helpCommand;

		private IUnityContainer _container;

		private IFbLogger _logger;

		private ObservableCollection<Inline> _markupInlines;
		private DelegateCommand _toggleTextModeCommand;
		private bool _isAutocompleteMode;
		private bool _isTextMode;
		private bool _isTextModeVisible;
		private bool _isHintVisible;
		private string _bbHelpId;
		private Dictionary<FunctionFlavorEnum, string> _bbHelpIds;
		private string _helpTooltip;

		public DelegateCommand HelpCommand
		{
			get
			{
				return this._helpCommand;
			}
			set
			{
				if (object.ReferenceEquals(this._helpCommand, value))
				{
					return;
				}
				this._helpCommand = value;
				base.OnPropertyChanged("HelpCommand");
			}
		}

		[Dependency]
		public IUnityContainer Container
		{
			get
			{
				return this._container;
			}
			set
			{
				if (object.ReferenceEquals(this._container, value))
				{
					return;
				}
				this._container = value;
				base.OnPropertyChanged("Container");
			}
		}

		[Dependency]
		public IFbLogger Logger
		{
			get
			{
				return this._logger;
			}
			set
			{
				if (object.ReferenceEquals(this._logger, value))
				{
					return;
				}
				this._logger = value;
				base.OnPropertyChanged("Logger");
			}
		}

		[Dependency]
		public IPreferencesService PreferencesService { get; set; }

		[Dependency]
		public IEventAggregator EventAggregator
		{
			get
			{
				return this._eventAggregator;
			}
			// A non-null aggregator triggers SubscribeEvents and null triggers UnsubscribeEvents.
			// There is no equality check, so each non-null assignment calls SubscribeEvents again.
			set
			{
				this._eventAggregator = value;
				if (this._eventAggregator != null)
				{
					this.SubscribeEvents();
					return;
				}
				this.UnsubscribeEvents();
			}
		}

		public ObservableCollection<Inline> MarkupInlines
		{
			get
			{
				return this._markupInlines;
			}
			set
			{
				if (object.ReferenceEquals(this._markupInlines, value))
				{
					return;
				}
				this._markupInlines = value;
				base.OnPropertyChanged("MarkupInlines");
			}
		}

		public string HintText
		{
			get
			{
				return this._hintText;
			}
			set
			{
				// Ordinal comparison means that setting identical text neither raises a
				// notification nor re-renders. Any real change is rendered right after the
				// HintText notification.
				if (string.Equals(this._hintText, value, StringComparison.Ordinal))
				{
					return;
				}
				this._hintText = value;
				base.OnPropertyChanged("HintText");
				this.ProcessMarkup();
			}
		}

		public DelegateCommand ToggleTextModeCommand
		{
			get
			{
				return this._toggleTextModeCommand;
			}
			set
			{
				if (object.ReferenceEquals(this._toggleTextModeCommand, value))
				{
					return;
				}
				this._toggleTextModeCommand = value;
				base.OnPropertyChanged("ToggleTextModeCommand");
			}
		}

		public bool IsAutocompleteMode
		{
			get
			{
				return this._isAutocompleteMode;
			}
			set
			{
				if (this._isAutocompleteMode == value)
				{
					return;
				}
				this._isAutocompleteMode = value;
				base.OnPropertyChanged("IsAutocompleteMode");
			}
		}

		public bool IsTextMode
		{
			get
			{
				return this._isTextMode;
			}
			set
			{
				if (this._isTextMode == value)
				{
					return;
				}
				this._isTextMode = value;
				base.OnPropertyChanged("IsTextMode");
			}
		}

		public bool IsTextModeVisible
		{
			get
			{
				return this._isTextModeVisible;
			}
			set
			{
				if (this._isTextModeVisible == value)
				{
					return;
				}
				this._isTextModeVisible = value;
				base.OnPropertyChanged("IsTextModeVisible");
			}
		}

		public bool IsHintVisible
		{
			get
			{
				return this._isHintVisible;
			}
			set
			{
				if (this._isHintVisible == value)
				{
					return;
				}
				this._isHintVisible = value;
				base.OnPropertyChanged("IsHintVisible");
			}
		}

		public string BbHelpId
		{
			get
			{
				return this._bbHelpId;
			}
			set
			{
				if (string.Equals(this._bbHelpId, value, StringComparison.Ordinal))
				{
					return;
				}
				this._bbHelpId = value;
				base.OnPropertyChanged("BbHelpId");
			}
		}

		public Dictionary<FunctionFlavorEnum, string> BbHelpIds
		{
			get
			{
				return this._bbHelpIds;
			}
			set
			{
				if (object.ReferenceEquals(this._bbHelpIds, value))
				{
					return;
				}
				this._bbHelpIds = value;
				base.OnPropertyChanged("BbHelpIds");
			}
		}

		public string HelpTooltip
		{
			get
			{
				return this._helpTooltip;
			}
			set
			{
				if (string.Equals(this._helpTooltip, value, StringComparison.Ordinal))
				{
					return;
				}
				this._helpTooltip = value;
				base.OnPropertyChanged("HelpTooltip");
			}
		}

		public HintViewModel()
		{
			this.MarkupInlines = new ObservableCollection<Inline>();
			// The parser is resolved by the registration name "HintMarkoutParser". Its Macros map
			// five short names, each to a bold tag followed by a color tag, so hint text can use a
			// macro name instead of writing both tags.
			this._markoutParser = new Lazy<MarkoutParser>(delegate
			{
				MarkoutParser markoutParser = this.Container.Resolve<MarkoutParser>("HintMarkoutParser", new ResolverOverride[0]);
				markoutParser.Macros = new Dictionary<string, string>
				{
					{
						"key",
						"{b}{color:FFDC6707}"
					},
					{
						"fld",
						"{b}{color:FF006400}"
					},
					{
						"relop",
						"{b}{color:FF0000FF}"
					},
					{
						"logop",
						"{b}{color:FFA0522D}"
					},
					{
						"fldval",
						"{b}{color:FF800080}"
					}
				};
				return markoutParser;
			});

			this._markoutRenderer = new Lazy<MarkoutRenderer>(() => 
				this.Container.Resolve<MarkoutRenderer>(new ResolverOverride[0]));

			// Sends a ToggleQuote user action and changes nothing locally. Within this class,
			// IsTextMode changes only when SetFromContext copies it from a context.
			this.ToggleTextModeCommand = new DelegateCommand(delegate
			{
				UserActionSender.SendUserAction(this.EventAggregator, new UserActionData
				{
					UserAction = UserActionEnum.ToggleQuote
				});
			});

			// The per-flavor dictionary takes priority over the single id. If there is no
			// dictionary and the id is blank, the command sends nothing.
			this.HelpCommand = new DelegateCommand(delegate
			{
				if (this.BbHelpIds != null)
				{
					UserActionSender.SendUserAction(this.EventAggregator, new UserActionData
					{
						UserAction = UserActionEnum.ShowHelp,
						Freight = this.BbHelpIds
					});
					return;
				}
				if (!string.IsNullOrWhiteSpace(this.BbHelpId))
				{
					UserActionSender.SendUserAction(this.EventAggregator, new UserActionData
					{
						UserAction = UserActionEnum.ShowHelp,
						Freight = this.BbHelpId
					});
				}
			});
		}

		private void SubscribeEvents()
		{
			// The handler assigns HintText, so a published string goes through the same
			// compare-and-render path as a direct assignment.
			this.showHintDirectEventSubscriptionToken = this.EventAggregator.GetEvent<ShowHintDirectEvent>().Subscribe(delegate(string s)
			{
				this.HintText = s;
			});
		}

		private void UnsubscribeEvents()
		{
			if (this.showHintDirectEventSubscriptionToken != null)
			{
				this.showHintDirectEventSubscriptionToken.Dispose();
				this.showHintDirectEventSubscriptionToken = null;
			}
		}

		public void SetFromContext(IFunctionBuilderViewModelContext context)
		{
			// A null hint in the context keeps the current text. In that case IsHintVisible below
			// can stay true because of an earlier hint.
			if (context.HintText != null)
			{
				this.HintText = context.HintText;
			}
			this.IsAutocompleteMode = context.IsAutocompleteMode;
			this.IsTextMode = context.IsTextMode;
			// True only while a token is being edited and that token is not an
			// IFbFunctionIdTokenViewModel. With no edit token it is false.
			this.IsTextModeVisible = (context.EditToken != null && !(context.EditToken is IFbFunctionIdTokenViewModel));
			this.IsHintVisible = (this.HintText != null);
			// Parameter metadata takes precedence over function metadata. When both are null,
			// BbHelpId, BbHelpIds and HelpTooltip keep their earlier values. Example: a parameter
			// DisplayName of "Ticker" gives the tooltip "Help for the Ticker parameter.", while a
			// blank name gives a null tooltip.
			if (context.ParameterMetadata != null)
			{
				this.BbHelpId = context.ParameterMetadata.BbHelpId;
				this.BbHelpIds = context.ParameterMetadata.BbHelpIds;
				this.HelpTooltip = (string.IsNullOrWhiteSpace(context.ParameterMetadata.DisplayName) ? null : string.Format("Help for the {0} parameter.", context.ParameterMetadata.DisplayName));
				return;
			}
			if (context.FunctionMetadata != null)
			{
				this.BbHelpId = context.FunctionMetadata.BbHelpId;
				this.BbHelpIds = context.FunctionMetadata.BbHelpIds;
				this.HelpTooltip = (string.IsNullOrWhiteSpace(context.FunctionMetadata.DisplayName) ? null : string.Format("Help for the {0} function.", context.FunctionMetadata.DisplayName));
			}
		}

		private void ProcessMarkup()
		{
			try {
				// Parse and Render are both called before Clear. So if either call itself throws,
				// the previous inlines stay displayed, and the exception is only logged.
				IEnumerable<TextRun> textRuns = this._markoutParser.Value.Parse(this.HintText);
				IEnumerable<Inline> blocks = this._markoutRenderer.Value.Render(textRuns, null);
				this.MarkupInlines.Clear();
				// Inlines are added one at a time to the existing collection instead of assigning
				// a new one. Bindings on the same ObservableCollection instance therefore see each
				// change.
				blocks.ToList<Inline>().ForEach(delegate(Inline inline)
				{
					this.MarkupInlines.Add(inline);
				});
			}
			catch (Exception e) {
				this.Logger.GetLogger(this).ErrorException("Error in ProcessMarkup", e);
			}
		}
	}
}
