using Talrotro.FunctionBuilder.Services.BChain;

namespace Talrotro.FunctionBuilder.UI.Events
{
    /// <summary>
    /// Payload of PredicateElementTokenContextEvent, pairing a predicate element context with the
    /// user action on it.
    /// </summary>
    public class PredicateElementTokenEventData
    {
        public PredicateElementTokenContext Context { get; set; }
        public PredicateElementUserActionEnum UserAction { get; set; }

        /// <summary>
        /// Used to make intelligent inferences about return key behavior (AutoAccept). ie when we are evaluating a key 
        /// down event, the return key should be evaluated as AutoAccept, otherwise after key release a second return event
        /// will be received and cause the selected element in the UI to accept. As part of adding literal support, intuitively
        /// return key should not just auto-accept since that would preclude a user from continuing to type a literal, even though
        /// in the old model return key would always autoaccept. Bottom line, allow code that has a good idea whether the event
        /// is about to be intercepted as interactionText to specify that it should be treated as an AutoAccept.
        /// </summary>
        public bool DefaultAcceptActionIsAcceptAutocomplete { get; set; }
    }
}
