/*
 * Resolves an external Markout tag to text. When the tag's parameter is BrentCrudeFuture, it
 * returns the ticker built by BrentCrudeFutureTickerCreator. Any other parameter, and any
 * exception, gives a fixed marker string.
 */
using Markout.Common.DataModel.Attribute;
using Markout.Input.Interfaces;
using System;

namespace Talrotro.FunctionBuilder.UI.MarkoutTagResolvers
{
    public class CommodityTickerMarkoutTagResolver : IExternalTagResolver
    {
        public string Resolve(TextAttributeExternal textAttributeExternal)
        {
            try
            {
                // String.Equals with two strings compares ordinally and is case-sensitive, so
                // "brentcrudefuture" does not match.
                if (String.Equals(textAttributeExternal.Parameter, "BrentCrudeFuture"))
                {
                    return new BrentCrudeFutureTickerCreator().CreateTicker();
                }
                else
                {
                    return "<unhandled>";
                }

            }
            catch
            {
                // Any exception, including a null attribute, gives this marker instead of
                // propagating to the caller.
                return "<exception>";
            }
        }
    }
}
