/*
 * Generic controller contract that holds an observable item list and a selected item, and gets
 * key-description tuples from an asynchronous service whose request type is string.
 */
using Talrotro.FunctionBuilder.Common.Interfaces;
using Talrotro.FunctionBuilder.Common.Tuples;
using Microsoft.Practices.Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Talrotro.FunctionBuilder.UI.ViewModel.Controllers
{
    /// <summary>
    /// Items must be equatable and comparable; keys must also be reference types.
    /// </summary>
    public interface IAutocompleteSelectionController<TItem, TKey>
        where TItem : IEquatable<TItem>, IComparable<TItem>
        where TKey : class, IComparable<TKey>, IEquatable<TKey>
    {
        TItem SelectedItem { get; set; }

        IAsyncService<string, IEnumerable<KeyDescriptionTuple>> ItemService { get; set; }

        ObservableCollection<TItem> Items { get; set; }

        void Reset();


        void DoSelect(TItem kdt);
    }
}
