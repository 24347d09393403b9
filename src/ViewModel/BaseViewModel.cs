/*
 * Base for view models that raise INotifyPropertyChanged. OnPropertyChanged reports one property,
 * defaulting to the caller's member name, and NotifyFor reports several in the order given.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
    /// <summary>
    /// This class has functionality useful to all view models.
    /// </summary>
    public class BaseViewModel : IBaseViewModel, INotifyPropertyChanged
    {
        protected void NotifyFor(params String[] propertyNames)
        {
            // Both methods copy the event to a local first, so a handler removed between the null
            // check and the call cannot cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null)
            {
                propertyNames.ToList().ForEach(n => handler(this, new PropertyChangedEventArgs(n)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public BaseViewModel(){}

        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
