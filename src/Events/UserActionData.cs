/*
 * Payload describing a user action: the action code, originating token view model, text, universe
 * function, token hierarchy and untyped freight. It also holds a sent flag that only code in this
 * assembly can set.
 */
using System;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.Model.Enumerations;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;

namespace Talrotro.FunctionBuilder.UI.Events
{
    public class UserActionData: ICloneable
    {
        public UserActionEnum UserAction { get; set; }
        public IFbTokenViewModel OriginatingToken { get; set; }
        public string Text { get; set; }
        public FbUniverseFunctionEnum UniverseFunction { get; set; }
        public IFbTokenHierarchy TokenHierarchy { get; set; }
        public object Freight { get; set; }

        public bool IsSentBySender { get; private set; }

        /// <summary>
        /// Internal, so only this assembly can mark the data as sent, and no member clears the flag
        /// once it is set.
        /// </summary>
        internal void SetIsSentBySender() {
            IsSentBySender = true;
        }

        /// <summary>
        /// Makes a shallow copy: the token, hierarchy and freight references are shared with the
        /// original, and IsSentBySender carries over.
        /// </summary>
        public object Clone() {
            return new UserActionData {
                UserAction = UserAction,
                OriginatingToken = OriginatingToken,
                Text = Text,
                UniverseFunction = UniverseFunction,
                TokenHierarchy = TokenHierarchy,
                Freight = Freight,
                IsSentBySender = IsSentBySender
            };
        }
    }
}
