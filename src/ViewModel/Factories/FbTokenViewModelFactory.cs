/*
 * Converts function-builder tokens between data-model objects and view models in both directions,
 * using one fixed table that pairs each view model class with a data-model interface. Both
 * directions find the pair, resolve the other side from the injected Unity container, then copy
 * values across with GetValuesFrom or SetValuesTo. Container must be injected before either method
 * is called. When no pair matches, or the resolved object lacks the expected interface, the method
 * throws InvalidOperationException rather than returning null.
 */
using System;
using System.Linq;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;
using Unity;

namespace Talrotro.FunctionBuilder.UI.ViewModel.Factories
{
  public class FbTokenViewModelFactory
  {
    [Dependency]
    public IUnityContainer Container { get; set; }

    public IFbTokenViewModel CreateFor(IFbToken fbToken)
    {
      // Matching uses the token's PrimaryInterfaceType by exact equality with the interface in
      // each pair, so a token reporting any interface not in the table throws.
      var map = _viewModelToDataModelClassMap.FirstOrDefault(t => t.Item2 == fbToken.PrimaryInterfaceType);
      if (map != null)
      {
        var fbTokenViewModel = Container.Resolve(map.Item1) as IFbTokenViewModel;
        if (fbTokenViewModel != null)
        {
          fbTokenViewModel.GetValuesFrom(fbToken);

          return fbTokenViewModel;
        }
      }

      throw new InvalidOperationException($"Cant create FbTokenViewModel for FbToken of type {fbToken.GetType().Name}");
    }

    public IFbToken CreateFor(IFbTokenViewModel fbTokenViewModel)
    {
      // Matching uses the view model's exact runtime type, so a subclass of a listed view model
      // finds no pair, and the container must be able to resolve the paired interface.
      var map = _viewModelToDataModelClassMap.FirstOrDefault(t => t.Item1 == fbTokenViewModel.GetType());
      if (map != null)
      {
        var fbToken = Container.Resolve(map.Item2) as IFbToken;
        if (fbToken != null)
        {
          fbTokenViewModel.SetValuesTo(fbToken);

          return fbToken;
        }
      }

      throw new InvalidOperationException($"Cant create FbToken for FbTokenViewModel of type {fbTokenViewModel.GetType().Name}");
    }

    /// <summary>
    /// Each view model and each interface appears once, so FirstOrDefault finds at most one pair in
    /// either direction.
    /// </summary>
    private static readonly Tuple<Type, Type>[] _viewModelToDataModelClassMap =
    {
      new Tuple<Type, Type>(typeof(FbTokenHierarchyViewModel),              typeof(IFbTokenHierarchy)),
      new Tuple<Type, Type>(typeof(FbFunctionTokenViewModel),               typeof(IFbFunctionToken)),
      new Tuple<Type, Type>(typeof(FbFunctionIdTokenViewModel),             typeof(IFbFunctionIdToken)),
      new Tuple<Type, Type>(typeof(FbParameterTokenViewModel),              typeof(IFbParameterToken)),
      new Tuple<Type, Type>(typeof(FbParameterIdTokenViewModel),            typeof(IFbParameterIdToken)),
      new Tuple<Type, Type>(typeof(FbParameterValueTokenViewModel),         typeof(IFbParameterValueToken)),
      new Tuple<Type, Type>(typeof(FbParameterValueOverrideTokenViewModel), typeof(IFbParameterValueOverrideToken)),
      new Tuple<Type, Type>(typeof(FbTextBlockTokenViewModel),              typeof(IFbTextBlockToken)),
      new Tuple<Type, Type>(typeof(FbTextTokenViewModel),                   typeof(IFbTextToken)),
      new Tuple<Type, Type>(typeof(FbLiteralTokenViewModel),                typeof(IFbLiteralToken)),
      new Tuple<Type, Type>(typeof(FbBlobTokenViewModel),                   typeof(IFbBlobToken)),
    };
  }
}
