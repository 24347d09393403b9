/*
 * Reads the chain type for a BChain predicate editor from the surrounding function token. From the
 * editor's text view model it walks up to the nearest IFbFunctionTokenViewModel parent and takes
 * the parameter whose ParameterId is "ChainType", ignoring case. It returns the trimmed text of
 * that parameter's first text token whose parent is a parameter value, so " abc " becomes "abc". A
 * missing step or blank text yields null.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using Talrotro.FunctionBuilder.UI.ViewModel;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;

namespace Talrotro.FunctionBuilder.UI.Controls.BChain
{
    // helper class that deals with getting information from the view model
    public class BChainViewModelContextHelper
    {
        private const string ChainTypeParameterId = "ChainType";

        /// <summary>
        /// Captured once in the constructor; when it is null, GetChainType returns null.
        /// </summary>
        private readonly FbTextTokenViewModel _bchainPredicateTextEditorVm;

        public BChainViewModelContextHelper(BChainPredicateTextEditor bChainPredicateTextEditor)
        {
            _bchainPredicateTextEditorVm = bChainPredicateTextEditor.GetVm();
        }

        public string GetChainType()
        {
            if (_bchainPredicateTextEditorVm != null)
            {
                var vm = _bchainPredicateTextEditorVm.GetParentOfType<IFbFunctionTokenViewModel>();
                if (vm != null && vm.ParameterTokens != null)
                {
                    var chainTypeVm = vm.ParameterTokens.FirstOrDefault(pvm => string.Equals(pvm.ParameterId, ChainTypeParameterId, StringComparison.InvariantCultureIgnoreCase));
                    if (chainTypeVm != null)
                    {
                        var chainTypeTextVm = chainTypeVm.EnumerateTokens().OfType<IFbTextTokenViewModel>().FirstOrDefault(t => t.Parent is IFbParameterValueTokenViewModel);
                        if (chainTypeTextVm != null && !string.IsNullOrWhiteSpace(chainTypeTextVm.Text))
                        {
                            return chainTypeTextVm.Text.Trim();
                        }
                    }
                }
            }

            return null;
        }
    }
}
