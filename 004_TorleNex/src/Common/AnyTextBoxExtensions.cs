/*
 * Wraps any WinForms control in an IAnyTextBox by looking up a factory keyed on control type. On
 * the first call, FindConstructors scans the assemblies that hold WinFormsTextBox and DevExTextBox
 * for concrete IAnyTextBox types. For each one it compiles a delegate around its single-parameter
 * constructor and keys it by that parameter's type. A catch-all entry for plain Control is added
 * afterwards. Later calls reuse the cached map and pick the first key the control's runtime type
 * is assignable to.
 */
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.GUI;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Forms;

namespace TorleNex.Common
{
    public static class AnyTextBoxExtensions
    {
        /// <summary>
        /// Null until the first AnyTextBox call fills it, then shared by every later call.
        /// </summary>
        private static IDictionary<Type, Func<Control, IAnyTextBox>> ctors = null;

        public static IAnyTextBox AnyTextBox([NotNull]this Control control)
        {
            if (ctors == null)
            {
                ctors = FindConstructors();
            }

            var type = control.GetType();

            // The first matching key wins, so the outcome depends on the dictionary's enumeration
            // order whenever several keys fit one control.
            foreach (var ctor in ctors)
            {
                if (ctor.Key.IsAssignableFrom(type))
                {
                    return ctor.Value(control);
                }
            }
            throw new ArgumentException("Could not find an appropriate IAnyTextBox implementation for " + type.Name, "control");
        }

        private static IDictionary<Type, Func<Control, IAnyTextBox>> FindConstructors()
        {
            var ctors = new ArrayListDictionary<Type, Func<Control, IAnyTextBox>>();
            var types = ReflectionUtils.GetAllSubclasses(typeof(IAnyTextBox), false, null, typeof(WinFormsTextBox).Assembly, typeof(DevExTextBox).Assembly);
            foreach (var type in types.Where(x => !x.IsAbstract && !x.IsInterface))
            {
                ConstructorInfo foundCtor = null;
                Type ctlType = null;
                // Takes the first constructor with exactly one parameter whose type is not
                // Control. A type whose only such constructor takes Control is skipped.
                foreach (var ctor in type.GetConstructors())
                {
                    var ps = ctor.GetParameters();
                    if (ps.Length == 1)
                    {
                        ctlType = ps[0].ParameterType;
                        if (ctlType != typeof(Control))
                        {
                            foundCtor = ctor;
                            break;
                        }
                    }
                }

                if (foundCtor != null)
                {
                    var ctl = Expression.Parameter(typeof(Control), "ctl");
                    // Builds ctl => (IAnyTextBox)new T((P)ctl). For a constructor T(TextBox), the
                    // key becomes TextBox and the delegate casts the Control to TextBox before
                    // calling it.
                    var expression = Expression.Lambda<Func<Control, IAnyTextBox>>(Expression.Convert(Expression.New(foundCtor, Expression.Convert(ctl, ctlType)), typeof(IAnyTextBox)), ctl);
                    var func = expression.Compile();
                    // Two implementations taking the same parameter type share one key, so the
                    // later one scanned replaces the earlier.
                    ctors[ctlType] = func;
                }
            }

            // Fallback that matches any control no other key claimed.
            ctors[typeof(Control)] = (ctl) => new ControlTextBox(ctl);
            return ctors;
        }
    }
}
