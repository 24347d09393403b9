/*
 * Base of the tokens that are made of parts. It keeps a private ordered list, and every add,
 * insert or index set goes through Adopt, so each part's Parent points back here. Removal clears
 * that link. The class provides the depth-first walk over a subtree, moves the selection among
 * sibling parts, and relinks parents recursively. Punctuate lets subclasses rebuild their parts
 * with literal punctuation while keeping the existing literal tokens.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Talrotro.FunctionBuilder.Model.Enumerations;

namespace Talrotro.FunctionBuilder.Model.DataModel
{
    /// <summary>
    /// Base of the tokens made of parts. Enumerating gives a copy of the parts, so callers may
    /// remove parts while they walk them.
    /// </summary>
    public abstract class FbPartsToken : FbToken, IFbPartsToken<IFbToken>
    {
        /// <summary>
        /// The parts in display order. Outside code changes them only through the IList members
        /// below.
        /// </summary>
        private readonly List<IFbToken> _parts = new List<IFbToken>();

        public IFbToken this[int index]
        {
            get { return _parts[index]; }
            set { _parts[index] = Adopt(value); }
        }

        public int Count
        {
            get { return _parts.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(IFbToken token)
        {
            _parts.Add(Adopt(token));
        }

        public void Insert(int index, IFbToken token)
        {
            _parts.Insert(index, Adopt(token));
        }

        public bool Remove(IFbToken token)
        {
            // A token that this list does not hold gives false and keeps its Parent.
            if (!_parts.Remove(token))
            {
                return false;
            }
            // The link is cleared only while it still points here, so a token already adopted by
            // another parent keeps that parent.
            if (token.Parent == this)
            {
                token.Parent = null;
            }
            return true;
        }

        public void RemoveAt(int index)
        {
            // This goes through Remove so that the parent link is cleared as well.
            Remove(_parts[index]);
        }

        public void Clear()
        {
            // Walks a copy, because Remove changes _parts.
            _parts.ToList().ForEach(t => Remove(t));
        }

        public int IndexOf(IFbToken token)
        {
            return _parts.IndexOf(token);
        }

        public bool Contains(IFbToken token)
        {
            return _parts.Contains(token);
        }

        public void CopyTo(IFbToken[] array, int arrayIndex)
        {
            _parts.CopyTo(array, arrayIndex);
        }

        public IEnumerator<IFbToken> GetEnumerator()
        {
            return _parts.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerable<IFbToken> GetAllSubTokens()
        {
            // The walk is pre-order: this token, then each part, descending only into FbPartsToken
            // parts. For a parameter with one value that holds one text part, the order is
            // parameter, id token, value, text token.
            var tokens = new List<IFbToken> { this };
            foreach (var part in _parts)
            {
                if (part is FbPartsToken partsToken)
                {
                    tokens.AddRange(partsToken.GetAllSubTokens());
                }
                else
                {
                    tokens.Add(part);
                }
            }
            return tokens;
        }

        public IFbToken GetFirstMatchingToken(Func<IFbToken, bool> predicate)
        {
            return GetAllSubTokens().FirstOrDefault(predicate);
        }

        public IFbToken GetSelectablePeerOf(IFbToken token, FbTokenDirectionEnum direction)
        {
            // A token that is not one of these parts gives null.
            int index = _parts.IndexOf(token);
            if (index < 0)
            {
                return null;
            }
            switch (direction)
            {
                case FbTokenDirectionEnum.Next:
                case FbTokenDirectionEnum.NextSibling:
                case FbTokenDirectionEnum.Right:
                    // Next, NextSibling and Right take the first selectable part after the token.
                    // The previous-type directions take the last selectable part before it.
                    // FirstSibling and LastSibling scan all parts and may return the token itself,
                    // and any other direction gives null.
                    return _parts.Skip(index + 1).FirstOrDefault(t => t.IsSelectable);
                case FbTokenDirectionEnum.PreviousSibling:
                case FbTokenDirectionEnum.Left:
                case FbTokenDirectionEnum.LEFT:
                    return _parts.Take(index).LastOrDefault(t => t.IsSelectable);
                case FbTokenDirectionEnum.FirstSibling:
                    return _parts.FirstOrDefault(t => t.IsSelectable);
                case FbTokenDirectionEnum.LastSibling:
                    return _parts.LastOrDefault(t => t.IsSelectable);
                default:
                    return null;
            }
        }

        public override IFbToken GetSelectable(FbTokenDirectionEnum direction)
        {
            // Down enters the first selectable part. Every other direction asks the parent for a
            // peer of this token.
            return direction == FbTokenDirectionEnum.Down ? _parts.FirstOrDefault(t => t.IsSelectable) : base.GetSelectable(direction);
        }

        public void SetParents()
        {
            foreach (var part in _parts)
            {
                // The recursion relinks the whole subtree, not just the direct parts.
                part.Parent = this;
                (part as FbPartsToken)?.SetParents();
            }
        }

        private IFbToken Adopt(IFbToken token)
        {
            token.Parent = this;
            return token;
        }

        protected List<T> PartsOf<T>()
        {
            return _parts.OfType<T>().ToList();
        }

        /// <summary>
        /// Rebuilds the parts as head, open, the items with a separator between each two, close.
        /// Literal tokens already present are reused, so their identifiers stay.
        /// </summary>
        protected void Punctuate(IFbToken head, IList<IFbToken> items, FbLiteralTokenValueEnum? open, FbLiteralTokenValueEnum separator, FbLiteralTokenValueEnum? close)
        {
            // Example: head id, open LQuote, items v1, v2, v3, separator Comma, close RQuote gives
            // id, LQuote, v1, Comma, v2, Comma, v3, RQuote. Each existing literal with a matching
            // value is used at most once, so with one old Comma the second separator is new.
            var unused = PartsOf<IFbLiteralToken>();
            IFbToken Literal(FbLiteralTokenValueEnum value)
            {
                var literal = unused.FirstOrDefault(l => l.LiteralTokenValue == value) ?? new FbLiteralToken { LiteralTokenValue = value };
                unused.Remove(literal);
                return literal;
            }

            var parts = new List<IFbToken>();
            if (head != null)
            {
                parts.Add(head);
            }
            if (open.HasValue)
            {
                parts.Add(Literal(open.Value));
            }
            for (int i = 0; i < items.Count; i++)
            {
                if (i > 0)
                {
                    parts.Add(Literal(separator));
                }
                parts.Add(items[i]);
            }
            if (close.HasValue)
            {
                parts.Add(Literal(close.Value));
            }
            // Clear unlinks every old part, and literals that went unused are dropped with it. Add
            // then relinks the parts that are kept, in the new order.
            Clear();
            parts.ForEach(Add);
        }
    }
}
