using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.UserInput;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;
using Microsoft.Practices.Prism.Commands;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
    public abstract class FbPartsTokenViewModel : FbTokenViewModel, IFbPartsTokenViewModel
    {
        private readonly ObservableCollection<IFbTokenViewModel> _parts = new ObservableCollection<IFbTokenViewModel>();

        /// <summary>
        /// The parent binding must be hooked before any part is added, or early parts would keep a
        /// null Parent.
        /// </summary>
        public FbPartsTokenViewModel()
        {
            _parts.CollectionChanged += (sender, args) =>
            {
                // Bind the parent property to this instance of the class when new items are added
                if (args.NewItems != null)
                {
                    // Only added items are re-parented; removed or replaced items keep their old
                    // Parent reference.
                    args.NewItems.Cast<IFbTokenViewModel>().ToList().ForEach(ptvm => ptvm.Parent = this);
                }
            };

            CycleDisplayModeCommand = new DelegateCommand(() => UserActionSender.SendUserAction(EventAggregator, new UserActionData { UserAction = UserActionEnum.CycleDisplayMode, OriginatingToken = this }));
        }

        private DelegateCommand _cycleDisplayModeCommand;

        public DelegateCommand CycleDisplayModeCommand
        {
            get { return _cycleDisplayModeCommand; }
            set
            {
                if (_cycleDisplayModeCommand == value) return;
                _cycleDisplayModeCommand = value;
                OnPropertyChanged("CycleDisplayModeCommand");
            }
        }

        #region IFbPartsToken Members

        public bool IsMultiPart
        {
            // True only for two or more parts; an empty or single-part token is not multi-part.
            get { return Parts.Count > 1; }
        }

        public override bool HasContent
        {
            // False for a token with no parts.
            get { return Parts.Any(p => p.HasContent); }
        }

        public ObservableCollection<IFbTokenViewModel> Parts
        {
            get { return _parts; }
            set
            {
                if (_parts == value) return;
                // Assigning the same collection is a no-op so two-way bindings can write it back;
                // any other collection throws because the CollectionChanged handler is attached
                // only to this one.
                throw new InvalidOperationException("You may not set the Parts property");
            }
        }

        /// <summary>
        /// Count the number of matches when passing the predicate to each token's visitor.
        /// </summary>
        /// <param name="predicate">The predicate</param>
        /// <returns>Number of matching tokens</returns>
        public int CountMatchingTokens(Predicate<IFbTokenViewModel> predicate)
        {
            int rv = 0;
            Accept(vmt =>
            {
                if (predicate(vmt)) ++rv;
                return true;
            });
            return rv;
        }

        /// <summary>
        /// Retrieves the matches when passing the predicate to each token's visitor.
        /// </summary>
        /// <param name="predicate">The predicate</param>
        /// <returns>List of matching tokens</returns>
        public IEnumerable<IFbTokenViewModel> GetMatchingTokens(Predicate<IFbTokenViewModel> predicate)
        {
            List<IFbTokenViewModel> rv = new List<IFbTokenViewModel>();
            Accept(vmt =>
            {
                if (predicate(vmt)) rv.Add(vmt);
                return true;
            });
            return rv.AsEnumerable();
        }

        /// <summary>
        /// Retrieves first match when passing the predicate to each token's visitor.
        /// </summary>
        /// <param name="predicate">The predicate</param>
        /// <returns>The first match</returns>
        public IFbTokenViewModel GetFirstMatchingToken(Predicate<IFbTokenViewModel> predicate)
        {
            IFbTokenViewModel rv = null;
            Accept(vmt =>
            {
                if (predicate(vmt))
                {
                    rv = vmt;
                    // Returning false stops the walk, so the first match in pre-order (this token,
                    // then each part depth-first) is the one returned.
                    return false;
                }
                return true;
            });
            return rv;
        }

        /// <summary>
        /// Copy the values of the fbToken into this FbPartsViewModel and create or update a corresponding
        /// view model for each token in fbParts
        /// </summary>
        /// <typeparam name="T">Type of fbPart</typeparam>
        /// <param name="fbToken">The source token. Must be an IFbPartsToken</param>
        public void GetPartsFrom<T>(IFbToken fbToken) where T : IFbToken
        {
            if (fbToken == null)
                throw new ArgumentNullException("fbToken");

            // Double check for the wrong thing passed in and prepare variables for upcoming lambdas
            IFbPartsToken<T> fbPartsToken = fbToken as IFbPartsToken<T>;
            if (fbPartsToken == null)
                throw new ArgumentException(string.Format("Token is of the wrong type: {0} in {1}", fbToken.GetType().Name, GetType().Name), "fbToken");

            // Get the generic stuff from the IFbParts
            base.GetValuesFrom(fbToken);

            // Now I need to sort out one of three situations for each FbParts:
            // (a) IFbToken node found on both sides => call its GetValuesFrom to update the view;
            // (b) IFbToken node found only on the source side => Create new view model with view factory; and then call its GetValuesFrom to update the view;
            // (c) IFbToken node found only on the destination side => Remove the associated view model from Parts list
            // Start by doing (a)
            var matches = fbPartsToken.Join(Parts, t => t.UniqueIdentifier, tvm => tvm.UniqueIdentifier, (t, tvm) => new Tuple<IFbToken, IFbTokenViewModel>(t, tvm)).ToList();

            // Now get (b)
            var part = fbPartsToken.Where(t => Parts.All(tvm => tvm.UniqueIdentifier != t.UniqueIdentifier)).Select(t => new Tuple<int, IFbToken>(fbPartsToken.IndexOf(t), t)).ToList();

            // And (c)
            List<IFbTokenViewModel> noMatches = Parts.Where(tvm => fbPartsToken.All(t => t.UniqueIdentifier != tvm.UniqueIdentifier)).ToList();

            // Now do the actual operations
            matches.ForEach(mit => mit.Item2.GetValuesFrom(mit.Item1));
            // Insert at the token's source index, clamped to the current count, so inserting near
            // the end never overruns while stale parts are still present; the exact order is
            // settled by the re-ordering loop below.
            part.ForEach(ai => Parts.Insert(Math.Min(ai.Item1, Parts.Count), Factory.CreateFor(ai.Item2)));
            // Removed view models are disposed here, so the caller must not reuse any part dropped
            // from Parts.
            noMatches.ForEach(tvm =>
            {
                Parts.Remove(tvm);
                tvm.Dispose();
            });

            // Now re-order the collections so thay are sorted in the same order as the fbParts
            for (int i = 0; i < fbPartsToken.Count; ++i)
            {
                // First throws if no part has the identifier, so every source token must have a
                // view model by this point, and identifiers are assumed unique on both sides.
                int idx = Parts.IndexOf(Parts.First(p => p.UniqueIdentifier == fbPartsToken[i].UniqueIdentifier));
                // Each pass pulls the matching part up to position i; parts at lower indexes are
                // already placed, so the Remove and Insert never disturb them. With source order
                // B, A and parts A, B, pass 0 moves B from index 1 to index 0.
                if (idx != i)
                {
                    IFbTokenViewModel tvm = Parts[idx];
                    Parts.Remove(tvm);
                    Parts.Insert(i, tvm);
                }
            }
        }

        /// <summary>
        /// Copy all the values from this FbPartsViewModel into the FbPartsToken
        /// </summary>
        /// <typeparam name="T">Type of FbPart</typeparam>
        /// <param name="fbToken">The FbParts to copy into (must be an IFbPartsToken)</param>
        public void SetPartsTo<T>(IFbToken fbToken) where T : IFbToken
        {
            if (fbToken == null)
                throw new ArgumentNullException("fbToken");

            IFbPartsToken<T> fbPartsToken = fbToken as IFbPartsToken<T>;
            if (fbPartsToken == null)
                throw new ArgumentException(string.Format("Token is of the wrong type: {0} in {1}", fbToken.GetType().Name, GetType().Name), "fbToken");

            base.SetValuesTo(fbToken);
            fbPartsToken.Clear();
            // The data model list is rebuilt from scratch, so its order always follows Parts; each
            // element must be a T or the cast throws.
            Parts.ToList().ForEach(p => fbPartsToken.Add((T) Factory.CreateFor(p)));
        }

        public IEnumerable<IFbTokenViewModel> GetAllSubTokens()
        {
            List<IFbTokenViewModel> rv = new List<IFbTokenViewModel>();
            Accept(t =>
            {
                rv.Add(t);
                return true;
            });
            return rv.AsEnumerable();
        }

        #endregion IFbPartsToken Members

        #region part of Visitor pattern

        public override bool Accept(Func<IFbTokenViewModel, bool> visitor)
        {
            // Call the visitor for our token ...
            if (!visitor(this))
                return false;

            // All stops at the first child whose visit returns false, so an early stop from the
            // visitor ends the whole walk and not just this branch.
            return _parts.All(p => p.Accept(visitor));
        }

        #endregion part of Visitor pattern

        #region Local utility functions

        /// <summary>
        /// Clears IsMarked on this token and every nested part.
        /// </summary>
        protected void UnmarkAll()
        {
            Accept(t =>
            {
                t.IsMarked = false;
                return true;
            });
        }
        #endregion Local utility functions
    }
}
