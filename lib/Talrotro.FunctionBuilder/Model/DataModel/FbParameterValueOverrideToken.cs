/*
 * Holds one override on a parameter value: an id and a value, each flagged as literal or quoted,
 * as plain settable state.
 */
using System;

namespace Talrotro.FunctionBuilder.Model.DataModel
{
    public class FbParameterValueOverrideToken : FbToken, IFbParameterValueOverrideToken
    {
        public string OverrideId { get; set; }

        public bool IsOverrideIdLiteral { get; set; }

        public string OverrideValue { get; set; }

        public bool IsOverrideValueLiteral { get; set; }

        public override Type PrimaryInterfaceType
        {
            get { return typeof(IFbParameterValueOverrideToken); }
        }
    }
}
