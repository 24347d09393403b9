/*
 * Runs a queue of function identifiers in order, turning each into a delegate through the supplied
 * getter and calling it with the shared user action context. The constructor stores itself on that
 * context, so steps can add to or clear the queue while Execute is running. Execute stops once the
 * queue is empty or a step sets SwitchActionTo. One lock object guards every read and write of the
 * queue; steps themselves run outside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talrotro.FunctionBuilder.Common.Logging;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

// ReSharper disable LoopCanBeConvertedToQuery

namespace Talrotro.FunctionBuilder.UI.UserInput
{
    public class ProcessActionPipeline : IProcessActionPipeline
    {
        private readonly Func<UserInputFunctionEnum, Action<IUserActionContext>> _functionGetter;
        private readonly IUserActionContext _context;
        private Queue<UserInputFunctionEnum> _functionPipeline;
        private readonly object _syncObject = new object();

        /// <summary>
        /// Only functionGetter and context are null-checked; a null functions sequence is rejected
        /// by the Queue constructor with ArgumentNullException.
        /// </summary>
        public ProcessActionPipeline(IUserActionContext context,
            IEnumerable<UserInputFunctionEnum> functions,
            Func<UserInputFunctionEnum, Action<IUserActionContext>> functionGetter, 
            IFbLogger logger)
        {
            if (functionGetter == null)
                throw new ArgumentNullException(nameof(functionGetter));

            if (context == null)
                throw new ArgumentNullException(nameof(context));

            _functionGetter = functionGetter;
            _context = context;
            Logger = logger;

            // Gives running steps a way back to this pipeline; UserActionContext.StopPipeline goes
            // through this reference to call ClearPipeline.
            _context.ActionPipeline = this;
            // The Queue constructor copies the sequence in its enumeration order, so later changes
            // to the caller's collection do not reach the pipeline.
            _functionPipeline = new Queue<UserInputFunctionEnum>(functions);
        }

        public IFbLogger Logger { get; set; }

        public void Execute()
        {
            // Re-evaluated after every step, so a step that enqueues extends the run and a step
            // that sets SwitchActionTo ends it early with the rest left queued; e.g. for [A, B,
            // C], if A sets SwitchActionTo then B and C stay in the queue.
            while (_functionPipeline.Any() && _context.SwitchActionTo == null)
            {
                bool success = false;
                UserInputFunctionEnum function = UserInputFunctionEnum.None;

                lock (_syncObject)
                {
                    // Checked again under the lock because another thread may have emptied the
                    // queue between the loop test and this point; success stays false and the loop
                    // simply re-tests.
                    if (_functionPipeline.Any())
                    {
                        function = _functionPipeline.Dequeue();
                        success = true;
                    }
                }

                if (success)
                {
                    // A null delegate from the getter is logged as an error and that step is
                    // skipped, and the loop carries on with the next function.
                    Action<IUserActionContext> processAction = _functionGetter(function);
                    if (processAction != null)
                    {
                        // Runs outside the lock so the step can call Enqueue or ClearPipeline on
                        // this pipeline without blocking.
                        processAction(_context);
                    }
                    else
                    {
                        string msg = $"ProcessActionPipeline error: there is no action for function Id {function}";
                        Logger.GetLogger(this).Error(msg);
                    }
                }
            }
        }

        /// <summary>
        /// Safe to call from a running step: the item is appended behind those already queued and
        /// is picked up by the same Execute loop.
        /// </summary>
        public void Enqueue(UserInputFunctionEnum userInputFunction)
        {
            lock (_syncObject)
            {
                _functionPipeline.Enqueue(userInputFunction);
            }
        }

        /// <summary>
        /// Called from within a step, this makes Execute return as soon as that step finishes,
        /// because the loop condition then sees an empty queue.
        /// </summary>
        public void ClearPipeline()
        {
            lock (_syncObject)
            {
                _functionPipeline.Clear();
            }
        }

        public bool GetIsPipelineEmpty()
        {
            lock (_syncObject)
            {
                return !_functionPipeline.Any();
            }
        }

        public bool Contains(UserInputFunctionEnum functionEnum)
        {
            lock (_syncObject)
            {
                // True when at least one queued entry equals the value; entries already dequeued
                // by Execute are not counted.
                return _functionPipeline.Any(f => f == functionEnum);
            }
        }

        public void Remove(UserInputFunctionEnum functionEnum)
        {
            lock (_syncObject)
            {
            }
        }

        private void Diagnostic(UserInputFunctionEnum functionEnum)
        {
            var l = _context.TokenHierarchy.GetMatchingTokens(t => t is IFbParameterToken p && p.ParameterId=="EndDate")
                .OfType<IFbParameterToken>()
                .ToList();

            var w = new System.Text.StringBuilder();

            w.AppendFormat("((((((((((((((((((( Function={0}, param count={1}:", functionEnum, l.Count);
            l.ForEach(p => 
            {
                w.AppendFormat(" {0} sel={1},", p.UniqueIdentifier.ToString(), p.IsSelected);
            });

            System.Console.WriteLine(w);
        }
    }
}
