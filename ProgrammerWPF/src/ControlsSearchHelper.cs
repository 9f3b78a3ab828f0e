/*
 * Walks the WPF visual tree through VisualTreeHelper to find FrameworkElements of type T,
 * optionally matched by Name. GetParentObject climbs through ancestors, GetChildObject returns the
 * first descendant found depth-first, and GetChildObjects gathers every matching descendant. In
 * all three a null or empty name matches any element of the type, and the starting object itself
 * is never tested.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Media;

namespace ProgrammerWPF
{
    internal class ControlsSearchHelper
    {
        // 向上查找指定 的类型父 类指定
        public static T? GetParentObject<T>(DependencyObject obj, string name) where T : FrameworkElement
        {
            DependencyObject parent = VisualTreeHelper.GetParent(obj);
            while (parent != null)
            {
                // Returns the nearest matching ancestor. The single | evaluates both sides but
                // gives the same result as ||.
                if (parent is T parentobj && (parentobj.Name == name | string.IsNullOrEmpty(name)))
                {
                    return parentobj;
                }
                parent = VisualTreeHelper.GetParent(parent);
            }
            return null;
        }

        // 向下查找指定的类型子类找
        public static T? GetChildObject<T>(DependencyObject obj, string name) where T : FrameworkElement
        {
            int childCount = VisualTreeHelper.GetChildrenCount(obj);
            DependencyObject child = null;
            T findchild = null;
            // Preorder search: each child is tested, and if it does not match, its whole subtree
            // is searched before the next sibling. A deep match under child 0 therefore wins over
            // a direct match at child 1.
            for (int i = 0; i <= childCount - 1; i++)
            {
                child = VisualTreeHelper.GetChild(obj, i);
                if (child is T element && element.Name == name | string.IsNullOrEmpty(name))
                {
                    return element;
                }
                else
                {
                    findchild = GetChildObject<T>(child, name);
                    if (findchild != null) 
                        return findchild;
                }
            }
            return null;
        }

        public static List<T> GetChildObjects<T>(DependencyObject obj, string name) where T : FrameworkElement
        {
            int childCount = VisualTreeHelper.GetChildrenCount(obj);
            DependencyObject child = null;
            List<T> list = new();
            for (int i = 0; i <= childCount - 1; i++)
            {
                child = VisualTreeHelper.GetChild(obj, i);
                if (child is T element)
                {
                    if (element.Name == name || string.IsNullOrEmpty(name))
                    {
                        list.Add(element);
                    }
                }
                // Recursion also runs into elements that matched, so matches nested inside a match
                // are returned too, each parent before its descendants.
                list.AddRange(GetChildObjects<T>(child, name));
            }
            return list;
        }
    }
}
