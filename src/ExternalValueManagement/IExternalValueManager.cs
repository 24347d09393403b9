/*
 * Requests external values for a user-action context and delivers the resulting ExternalValue
 * sequence to the callback held in ResultHandler.
 */
using System;
using System.Collections.Generic;
using Talrotro.FunctionBuilder.Common.Data;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

namespace Talrotro.FunctionBuilder.UI.ExternalValueManagement
{
    public interface IExternalValueManager
    {
        void RequestExternalValues(IUserActionContext context);
        Action<IEnumerable<ExternalValue>> ResultHandler { get; set; }
    }
}
