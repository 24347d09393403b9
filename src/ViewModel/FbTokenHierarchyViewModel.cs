/*
 * Keeps a view-model token tree in step with its IFbTokenHierarchy data token and can hold one
 * nested child hierarchy. GetValuesFrom loads parts and the child from a data token, and
 * SetValuesTo writes them back. GetDataModel first marks a chosen token, then has Factory build a
 * fresh data tree and link its parents. GetAllErrors gathers the Errors of every token that Accept
 * visits. The load, save and build methods serialize on one per-instance lock.
 */
namespace Talrotro.FunctionBuilder.UI.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Talrotro.FunctionBuilder.Common.Errors;
    using Talrotro.FunctionBuilder.Model.DataModel;
    using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;

    public class FbTokenHierarchyViewModel : FbPartsTokenViewModel, IFbTokenHierarchyViewModel
    {
        /// <summary>
        /// Per-instance lock taken by GetDataModel, GetValuesFrom and SetValuesTo, but not by
        /// GetAllErrors. A child hierarchy uses its own lock, not this one.
        /// </summary>
        private readonly object _syncObject = new object();

        //------------------------- ViewModel Property (Public)

        private IFbTokenHierarchyViewModel _childHierarchy;

        /// <summary>
        /// The ChildHierarchy
        /// </summary>
        public IFbTokenHierarchyViewModel ChildHierarchy
        {
            get
            {
                return _childHierarchy;
            }

            set
            {
                if (_childHierarchy == value)
                {
                    return;
                }

                // Writing the current value is a no-op; any other value throws. The child only
                // changes through the _childHierarchy field in GetValuesFrom.
                throw new InvalidOperationException("Do not call the ChildHierarchy setter. Call CreateChildHierarchy instead.");
            }
        }

        public IFbTokenHierarchy GetDataModel(IFbTokenViewModel markToken = null)
        {
            lock (_syncObject)
            {
                // Earlier marks are cleared first, so the new mark is in place when
                // Factory.CreateFor(this) builds the data tokens.
                UnmarkAll();

                if (markToken != null)
                {
                    markToken.IsMarked = true;
                }

                var rootDataToken = Factory.CreateFor(this) as IFbTokenHierarchy;

                // Parent links on the new data tree are set here, after the factory has built the
                // whole tree.
                rootDataToken.SetParents();

                return rootDataToken;
            }
        }

        public override void GetValuesFrom(IFbToken fbToken)
        {
            lock (_syncObject)
            {
                if (fbToken == null)
                {
                    throw new ArgumentNullException("fbToken");
                }

                var hierarchyToken = fbToken as IFbTokenHierarchy;

                // Any token that is not an IFbTokenHierarchy is rejected, and the message names
                // both the token's type and this view model's type.
                if (hierarchyToken != null == false)
                {
                    throw new ArgumentException(string.Format("Token is of the wrong type: {0} in {1}", fbToken.GetType().Name, GetType().Name), "fbToken");
                }

                GetPartsFrom<IFbToken>(fbToken);

                if (hierarchyToken.ChildHierarchy != null)
                {
                    // An existing child view model is updated in place, so its identity is kept. A
                    // new one is built by Factory only when none exists yet.
                    if (ChildHierarchy == null)
                    {
                        _childHierarchy = (IFbTokenHierarchyViewModel)Factory.CreateFor((IFbToken)hierarchyToken.ChildHierarchy);
                    }
                    else
                    {
                        ChildHierarchy.GetValuesFrom(hierarchyToken.ChildHierarchy);
                    }
                }
                else
                {
                    // A data token without a child also drops any child this view model held.
                    _childHierarchy = null;
                }
            }
        }

        public override void SetValuesTo(IFbToken fbToken)
        {
            lock (_syncObject)
            {
                if (fbToken == null)
                {
                    throw new ArgumentNullException("fbToken");
                }

                var hierarchyToken = fbToken as IFbTokenHierarchy;

                if (hierarchyToken != null == false)
                {
                    throw new ArgumentException(string.Format("Token is of the wrong type: {0} in {1}", fbToken.GetType().Name, GetType().Name), "fbToken");
                }

                SetPartsTo<IFbToken>(fbToken);

                // With no child here, the data token's ChildHierarchy is left as it was. It is not
                // set to null.
                if (ChildHierarchy != null)
                {
                    hierarchyToken.ChildHierarchy = (IFbTokenHierarchy)Factory.CreateFor((IFbTokenViewModel)ChildHierarchy);
                }
            }
        }

        //=========================  HIERARCHY STUFF ========================

        public IEnumerable<ErrorInfo> GetAllErrors()
        {
            var rv = new List<ErrorInfo>();

            // The visitor returns true on every call.
            Accept(
                vmt =>
                    {
                        rv.AddRange(vmt.Errors);
                        return true;
                    });

            return rv.AsEnumerable();
        }
    }
}
