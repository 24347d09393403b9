/*
 * Exercises FunctionBuilderMetadata built with a factory that turns each service name into a
 * FixedSet, so values drawn from a named service come back as "name:typed text". The tests cover
 * lookup of functions and parameters whatever the case, and the single-date BDH overload whose
 * EndDate is locked to StartDate. They also cover listing absent mandatory and optional
 * parameters, error reporting on function data, and display values taken from the data file or
 * from a service. NewFunctionData builds the data the error test checks, grouping repeated
 * parameter ids into one ParameterData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talrotro.FunctionBuilder.Common.Async;
using Talrotro.FunctionBuilder.Common.Tuples;
using Talrotro.FunctionBuilder.Metadata.Data;
using Talrotro.FunctionBuilder.Metadata.Data.Interfaces;
using Talrotro.FunctionBuilder.Metadata.Elements;
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
using Talrotro.FunctionBuilder.Metadata.Interfaces;
using Xunit;

namespace Talrotro.FunctionBuilder.Tests.Metadata
{
    public class FunctionBuilderMetadataTests
    {
        /// <summary>
        /// Whenever the metadata needs a value service by name, this factory gives it a FixedSet
        /// carrying that name, which is why the Fields display value below starts with the service
        /// name.
        /// </summary>
        private readonly FunctionBuilderMetadata _metadata = new FunctionBuilderMetadata(name => new FixedSet(name));

        [Fact]
        public void ParametersAreFoundByIdWhateverTheCase()
        {
            Assert.True(_metadata.TryGetMetadata("bdh", "startdate", out var function, out var parameter));
            Assert.Equal("BDH", function.Id);
            Assert.Equal("StartDate", parameter.Id);
            // A failed parameter lookup still returns the function when the function exists, and
            // sets parameter to null.
            Assert.False(_metadata.TryGetMetadata("BDH", "NoSuchParameter", out function, out parameter));
            Assert.Equal("BDH", function.Id);
            Assert.Null(parameter);
            Assert.False(_metadata.TryGetFunctionMetadata("NOSUCH", out _));

            // the single-date overload has the optional parameters of BDH, and its end date copies the start date
            Assert.True(_metadata.TryGetMetadata("BDH.1pt", "Per", out function, out parameter, true));
            Assert.True(function.TryGetValueIsLockedToOtherParameter("EndDate", out var locking));
            Assert.Equal("StartDate", locking.Id);
        }

        [Fact]
        public void AbsentParametersAreThoseNotAmongTheCurrentIds()
        {
            _metadata.TryGetFunctionMetadata("BDH", out var bdh);
            // The current ids match whatever their case ("SECURITY" finds Security), and a null id
            // is tolerated, so only StartDate and EndDate are reported, in that order.
            Assert.Equal(new[] { "StartDate", "EndDate" }, bdh.GetAbsentMandatoryParameters(new[] { "SECURITY", "Fields", null }).Select(p => p.Id));
            var optional = bdh.GetAbsentOptionalParameters(new[] { "Security", "Per" }).Select(p => p.Id).ToList();
            Assert.Contains("Days", optional);
            Assert.DoesNotContain("Per", optional);
            // EndDate is missing but is left out because it is mandatory in BDH, as the previous
            // assertion shows, and Per is left out because it is present.
            Assert.DoesNotContain("EndDate", optional);
        }

        [Fact]
        public void MissingEmptyOrTooManyValuesAreErrors()
        {
            // Per is given twice, so NewFunctionData puts both values under one parameter;
            // Security has an empty value.
            var functionData = NewFunctionData("BDH", ("Security", ""), ("Fields", "PX_LAST"), ("Per", "W"), ("Per", "M"));
            _metadata.GetFunctionErrors("BDH", functionData);
            // Errors holds the function-level errors, here the missing mandatory parameters under
            // their display names; in GetAllErrors they come first, so skipping two leaves the
            // errors of single parameters: the empty Security and Per's second value over its
            // limit of one.
            Assert.Equal(new[] { "Start Date is missing.", "End Date is missing." }, functionData.Errors.Select(e => e.Description));
            Assert.Equal(new[] { "Security needs a value.", "Periodicity takes at most 1 value(s)." }, functionData.GetAllErrors().Skip(2).Select(e => e.GetErrorInfo().Description));
        }

        [Fact]
        public void DisplayValuesComeFromTheDataFileOrFromTheNamedService()
        {
            _metadata.TryGetMetadata("BDH", "Per", out _, out var per);
            // Periodicity's values come from the data file; End is called right after Begin, and
            // the keys are the six periodicity codes in this order.
            Assert.Equal(new[] { "D", "W", "M", "Q", "S", "Y" }, per.EndGetDisplayValues(per.BeginGetDisplayValues(new FunctionData())).Select(kdt => kdt.Key));

            _metadata.TryGetMetadata("BDH", "Fields", out _, out var fields);
            var result = fields.BeginGetDisplayValues(new FunctionData { CurrentParameterValue = "PX" });
            // Fields draws its values from a named service, so the test waits up to a second on
            // the handle before calling End; FixedSet answers with the service name joined to the
            // typed text PX.
            Assert.True(result.AsyncWaitHandle.WaitOne(1000));
            Assert.Equal(new[] { "OverridableFieldMnemonics:PX" }, fields.EndGetDisplayValues(result).Select(kdt => kdt.Key));
        }

        /// <summary>
        /// Builds FunctionData from (id, value) pairs, giving each value its own Guid; pairs that
        /// share an id become one ParameterData with several values, and functionId and every
        /// parameter id must exist in the metadata, since the looked-up objects are used directly.
        /// </summary>
        private FunctionData NewFunctionData(string functionId, params (string Id, string Value)[] values)
        {
            _metadata.TryGetFunctionMetadata(functionId, out var function);
            var functionData = new FunctionData { FunctionMetadata = function };
            foreach (var group in values.GroupBy(v => v.Id))
            {
                function.TryGetParameterMetadata(group.Key, out var parameter);
                functionData.Parameters.Add(parameter, new ParameterData(parameter.GetParameterValueData(group.Select(v => Tuple.Create(Guid.NewGuid(), v.Value, false)))));
            }
            return functionData;
        }

        /// <summary>A value service answering with one tuple made of its name and the typed text.</summary>
        private class FixedSet : IStandardSetProviderAsyncService
        {
            private readonly string _name;

            public FixedSet(string name)
            {
                _name = name;
            }

            /// <summary>
            /// Builds the result at once, holding one tuple whose key joins the service name and
            /// the current parameter value with a colon, e.g. "OverridableFieldMnemonics:PX".
            /// </summary>
            public IAsyncResult BeginGetValuesOfSet(IFunctionData functionData, object state)
            {
                return GenericAsyncResult<IEnumerable<KeyDescriptionTuple>>.CreateImmediateResult(state,
                    new[] { new KeyDescriptionTuple { Key = _name + ":" + functionData.CurrentParameterValue } });
            }

            public IEnumerable<KeyDescriptionTuple> EndGetValuesOfSet(IAsyncResult asyncResult)
            {
                // Only a result made by BeginGetValuesOfSet may be passed in; the cast recovers
                // its tuple list.
                return ((GenericAsyncResult<IEnumerable<KeyDescriptionTuple>>)asyncResult).Result;
            }
        }
    }
}
