/*
 * Hierarchy view model that is also a parts token, links to one child hierarchy, and returns
 * ErrorInfo errors.
 */
using Talrotro.FunctionBuilder.Common.Errors;
using System.Collections.Generic;

namespace Talrotro.FunctionBuilder.UI.ViewModel.Interfaces
{
    // for handling based on generic type interface
    public interface IFbTokenHierarchyViewModel : IFbPartsTokenViewModel
    {
        IFbTokenHierarchyViewModel ChildHierarchy { get; set; }

        IEnumerable<ErrorInfo> GetAllErrors(); 
    }
}
