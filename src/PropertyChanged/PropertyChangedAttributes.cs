/*
 * Declares marker attributes with no behaviour of their own. Every constructor body is empty and
 * no type has properties, so any property names passed in are kept only in the attribute metadata,
 * where code that reads that metadata can find them.
 */
namespace PropertyChanged
{
  using System;

  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
  public class AlsoNotifyForAttribute : Attribute
  {
    public AlsoNotifyForAttribute(string property) { }
    public AlsoNotifyForAttribute(string property, params string[] otherProperties) { }
  }

  /// <summary>
  /// Inherited = false means a derived class does not report this attribute from its base class
  /// when it is queried through reflection with inheritance.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field, Inherited = false)]
  public class DoNotNotifyAttribute : Attribute { }

  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
  public class DoNotSetChangedAttribute : Attribute { }

  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
  public class DependsOnAttribute : Attribute
  {
    public DependsOnAttribute(string dependency) { }
    public DependsOnAttribute(string dependency, params string[] otherDependencies) { }
  }

  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
  public class DoNotCheckEqualityAttribute : Attribute { }

  [AttributeUsage(AttributeTargets.Class, Inherited = false)]
  public class ImplementPropertyChangedAttribute : Attribute { }
}
