using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Talrotro.FunctionBuilder.UI.Helpers
{
    /// <summary>
    /// Non-object class that provides static helper functions that allow us to query the
    /// logical tree for interesting objects.
    /// </summary>
    public static class VisualTreeSearcher
    {
        /// <summary>
        /// Retrieves the root of the visual tree, starting at depObj.
        /// </summary>
        /// <param name="d">A framework element that is part of the visual tree for which you
        /// want to retrieve the root.</param>
        /// <returns>The root/top-most parent of d, the element that is the visual tree
        /// in which d lives.</returns>
        public static DependencyObject FindVisualTreeRoot(DependencyObject d)
        {
            // This VisualTreeHelper class doesn't go all the way up the tree, and things like
            // menu items aren't search-able that way.
            DependencyObject rv = null;
            // The upward walk always includes d itself, so a Visual with no parent is its own
            // root. Non-visual ancestors are never recorded, so the result is the topmost Visual
            // or Visual3D. The result is null if d is null or there is no Visual or Visual3D on
            // the chain.
            VisitVisualTreeUpwards(d, delegate(DependencyObject depObj)
            {
                rv = depObj; // We want to just keep whatever was last passed in
                return true;
            });

            return rv;
        }

        /// <summary>
        /// Retrieves the first parent of an element of the given type.
        /// </summary>
        /// <typeparam name="T">Element type to search for.</typeparam>
        /// <param name="d">A framework element that is part of the visual tree for which you
        /// want to find a parent of type T</param>
        /// <returns>The first parent of type T, or null if none is found.</returns>
        public static T FindVisualParentOfType<T>(DependencyObject d) where T : class
        {
            T rv = null;
            VisitVisualTreeUpwards(d, delegate(DependencyObject depObj)
            {
                // A match only counts if the element is a Visual or Visual3D, because the upward
                // walk hands nothing else to the visitor.
                if (depObj is T)
                {
                    rv = depObj as T;
                }
                // The walk stops at the first match. Because d itself is visited first, d is
                // returned when it is already of type T.
                return rv == null;
            });

            return rv;
        }

        /// <summary>
        /// Retrieves a list of children of a given type, searching not just direct children but all
        /// descendants in the tree.
        /// </summary>
        /// <typeparam name="T">The type of child to search for.</typeparam>
        /// <param name="d">The tree to search.</param>
        /// <returns>All children of the given type.</returns>
        public static IEnumerable<T> FindChildrenOfType<T>(DependencyObject d) where T : DependencyObject
        {
            List<T> rv = new List<T>();
            // Matches are collected level by level in visit order. The starting element is not
            // included even when it is of type T.
            VisitVisualTree(d, delegate(DependencyObject depObj)
            {
                T child = depObj as T;
                if (child != null)
                {
                    rv.Add(child);
                }
                return true;
            });

            return rv;
        }

        /// <summary>
        /// Locates the first child element that is of the given type.
        /// </summary>
        /// <typeparam name="T">The type of element to search for.</typeparam>
        /// <param name="d">The depenency object to begin searching (assumed to be the root 
        /// element of a tree).</param>
        /// <param name="foundChild">On exit, set to the first child element of the given type,
        /// or to null if no child element of the given type is found.</param>
        /// <returns>True if such an element is found, otherwise false.</returns>
        public static bool TryGetFirstChildOfType<T>(DependencyObject d, out T foundChild) where T : DependencyObject
        {
            T rv = null;
            VisitVisualTree(d, delegate(DependencyObject depObj)
            {
                T child = depObj as T;
                if (child != null)
                {
                    rv = child;
                    // Returning false stops the walk, so only the first match in visit order is
                    // kept.
                    return false;
                }
                return true;
            });
            foundChild = rv;
            return foundChild != null;
        }

        /// <summary>
        /// An overload that helps figure out the class that we should be checking the type
        /// argument T against.
        /// </summary>
        public static bool TryGetFirstChildOfClassType<T>(DependencyObject d, out T foundChild) where T : class
        {
            // The walk below never visits d itself, so d is checked here first and is returned
            // when it already matches.
            if (d is T)
            {
                foundChild = d as T;
                return true;
            }

            T rv = null;
            VisitVisualTree(d, delegate(DependencyObject depObj)
            {
                if (depObj is T)
                {
                    rv = depObj as T;
                    return false;
                }
                return true;
            });
            foundChild = rv;
            return foundChild != null;
        }

        /// <summary>
        /// Finds the first instance of a DependencyObject which has a given name.
        /// </summary>
        /// <param name="d">The root of the tree to search.</param>
        /// <param name="name">The name of the element to search for.</param>
        /// <returns>The first element under `d` that has the given name, or null if no matching element is found.</returns>
        public static FrameworkElement FindFrameworkElementByName(DependencyObject d, string name)
        {
            FrameworkElement rv = null;
            // A null name is rejected before any walking happens.
            if (name == null)
            {
                throw new ArgumentException("May not be null", nameof(name));
            }
            VisitVisualTree(d, delegate(DependencyObject depObj)
            {
                FrameworkElement element = depObj as FrameworkElement;
                // Only FrameworkElements can match, and the comparison is exact and
                // case-sensitive.
                if (element != null && name == element.Name)
                {
                    rv = element;
                    return false;
                }
                return true;
            });

            return rv;
        }

        /// <summary>
        /// The starting element itself is never passed to the visitor, only its descendants. A null
        /// start visits nothing.
        /// </summary>
        public static void VisitVisualTree(DependencyObject d, Func<DependencyObject, bool> visitor)
        {
            VisitVisualTreeCore(d, visitor);
        }

        private static bool VisitVisualTreeCore(DependencyObject d, Func<DependencyObject, bool> visitor)
        {
            if (d != null)
            {
                // Every direct child is offered to the visitor before any grandchild. The first
                // match is therefore the shallowest one under each parent, not the first one in
                // plain depth-first order.
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(d); ++i)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(d, i);
                    // A false return from the visitor stops the whole walk, including all outer
                    // recursion levels. That is why the core method returns a bool.
                    if (!visitor(child))
                    {
                        return false;
                    }
                }

                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(d); ++i)
                {
                    // Each child is visited again here as the root of its own subtree. Since the
                    // core method never passes its own argument to the visitor, each element is
                    // still visited only once.
                    if (!VisitVisualTreeCore(VisualTreeHelper.GetChild(d, i), visitor))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Visits visual/logical tree arguments in reverse order. <paramref name="d"/> <paramref name="visitor"/>
        /// is called on `d` and every one of its ancestors, until one of the calls to `visitor` returns false.
        /// </summary>
        public static void VisitVisualTreeUpwards(DependencyObject d, Func<DependencyObject, bool> visitor)
        {
            DependencyObject current = d;
            while (current != null)
            {
                // Elements that are neither Visual nor Visual3D, such as content elements inside a
                // document, are never passed to the visitor. They are only stepped over through
                // their logical parent, so the walk can continue past places where the visual
                // parent chain alone would stop.
                if (current is Visual || current is Visual3D)
                {
                    if (!visitor(current))
                    {
                        break;
                    }

                    // A false return from the visitor ends the walk before this step, so no
                    // further ancestors are visited.
                    current = VisualTreeHelper.GetParent(current);
                }
                else
                {
                    current = LogicalTreeHelper.GetParent(current);
                }
            }
        }
    }
}
