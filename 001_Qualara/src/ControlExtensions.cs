/*
 * Runs delegates on the thread that owns a Windows Forms control or an ISynchronizeInvoke target,
 * either queued with BeginInvoke or blocking with Invoke, and calls them directly when the caller
 * is already on that thread. SingleTaskAsync keeps one executor per control for each pair of
 * argument type and result type, in a dictionary stored in control.Tag. The executor is built on
 * the first call with that call's handlers and reused by later calls. It is cancelled when the
 * parent form closes or the control is disposed. The shorter overloads all funnel into the full
 * SingleTaskAsync.
 */
using Qualara.Exceptions;
using Qualara.Threading;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Qualara
{
    public static class ControlExtensions
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void UIThread(this Control control, Action code)
        {
            // InvokeRequired is true off the thread that created the control's handle; BeginInvoke
            // then queues the code and returns at once, so the caller does not wait and any
            // exception from code is raised on the UI thread, not here.
            if (control.InvokeRequired)
            {
                control.BeginInvoke(code);
            }
            else
            {
                code();
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void UIThread(this ISynchronizeInvoke control, Action code)
        {
            if (control.InvokeRequired)
            {
                // ISynchronizeInvoke.BeginInvoke takes an argument array; an empty one matches the
                // parameterless Action.
                control.BeginInvoke(code, new object[0]);
            }
            else
            {
                code();
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void UIThreadInvoke(this Control control, Action code)
        {
            if (control.InvokeRequired)
            {
                // Invoke blocks the caller until code has finished on the UI thread.
                control.Invoke(code, new object[0]);
            }
            else
            {
                code();
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T UIThreadInvoke<T>(this Control control, Func<T> code)
        {
            if (control.InvokeRequired)
            {
                // Control.Invoke returns object, so the delegate's result is cast back to T.
                return (T) control.Invoke(code);
            }

            return code();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T OnUiThreadInvoke<T>(this Control control, Func<T> code)
        {
            // A null control makes code run directly on the calling thread instead of throwing.
            return control != null && control.InvokeRequired ?
                (T)control.Invoke(code) : code();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void OnUiThreadInvoke(this ISynchronizeInvoke control, Action code)
        {
            if (control != null && control.InvokeRequired)
            {
                control.Invoke(code, new object[0]);
                return;
            }
            code();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void OnUiThread(this Control control, Action action)
        {
            // With no control there is no thread to marshal to, so the action runs at once on the
            // caller's thread; otherwise it is queued as UIThread does.
            if (control == null)
                action();
            else
                control.UIThread(action);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void OnUiThread(this ISynchronizeInvoke control, Action action)
        {
            if (control == null)
                action();
            else
                control.UIThread(action);
        }

        public static void SingleTaskAsync<TA, TR>(
            this Control control,
            Func<TA, TR> backgroundOperation,
            Action<TA, TR> onComplete,
            Action<bool> onBusy,
            Action<ProgressInfo> onProgress,
            TA arg,
            bool alwaysExecute = false)
        {
            IDictionary<SingleTaskKey, object> d;
            // Tag serves as this control's registry of executors; any other non-null Tag value
            // makes the call throw, so a control cannot use Tag for its own data and this method
            // at once.
            d = control.Tag as IDictionary<SingleTaskKey, object>;
            if (d == null)
            {
                if (control.Tag != null)
                    throw new QualaraProgrammerException(
                        $"control.Tag is already in use: {control.Tag}");
                d = new Dictionary<SingleTaskKey, object>();
                control.Tag = d;
            }

            // The key holds only the two types, so calls with the same TA and TR on one control
            // share an executor; e.g. two SingleTaskAsync<string,int> calls with different lambdas
            // both run the first call's operation, onComplete, onBusy, onProgress and
            // alwaysExecute.
            var key = new SingleTaskKey(typeof(TA), typeof(TR));
            object v;
            SingleTaskExecutor<TA, TR> executor;

            if (!d.TryGetValue(key, out v) ||
                v == null)
            {
                executor = new SingleTaskExecutor<TA, TR>(
                    backgroundOperation, onComplete, onBusy, control);
                if (alwaysExecute)
                    executor.AlwaysExecute = true;

                if (onProgress != null)
                {
                    executor.ProgressReported += (s, e) => onProgress(e.Progress);
                }
                // FindForm returns null while the control is not on a form; then only the Disposed
                // handler cancels the executor.
                var parent = control.FindForm();
                if (parent != null)
                {
                    parent.FormClosed += (s, e) => executor.Cancel();
                }
                control.Disposed += (s, e) => executor.Cancel();
                d[key] = executor;
            }
            else
            {
                // An entry under this key that is not the expected executor type means Tag's
                // dictionary was filled by other code, which is reported as a programmer error.
                executor = v as SingleTaskExecutor<TA, TR>;
                if (executor == null)
                {
                    throw new QualaraProgrammerException(
                            $"Expected SingleTaskExecutor<{typeof(TA).Name}:{typeof(TR).Name}> but got {v.GetType().FullName} ({v})");
                }
            }
            // Execute runs on every call, whether the executor was just built or reused.
            executor.Execute(arg);
        }

        public static void SingleTaskAsync<TA, TR>(
            this Control control,
            Func<TA, TR> backgroundOperation,
            Action<TA, TR> onComplete,
            TA arg)
        {
            control.SingleTaskAsync(backgroundOperation, onComplete, onBusy: null, onProgress: null, arg: arg);
        }

        public static void SingleTaskAsync<TA, TR>(
            this Control control,
            Func<TA, TR> backgroundOperation,
            Action<TA, TR> onComplete,
            Action<bool> onBusy,
            TA arg)
        {
            control.SingleTaskAsync(backgroundOperation, onComplete, onBusy, onProgress: null, arg: arg);
        }

        public static void SingleTaskAsync<TA, TR>(
            this Control control,
            Func<TA, TR> backgroundOperation,
            Action<TA, TR> onComplete,
            Control spinner,
            TA arg,
            bool alwaysExecute = false)
        {
            // The busy callback shows the spinner while the operation runs and hides it
            // afterwards.
            control.SingleTaskAsync(backgroundOperation, onComplete, (b) => spinner.Visible = b,
                onProgress: null, arg, alwaysExecute);
        }

        public static void SingleTaskAsync(
            this Control control,
            Action backgroundOperation,
            Action onComplete,
            Control spinner)
        {
            // Every call of this overload on one control shares the same executor, which keeps the
            // handlers of the first call, so the operation and completion of each call are passed
            // as its argument; a call with other ones runs them.
            control.SingleTaskAsync((Tuple<Action, Action> a) =>
            {
                a.Item1();
                // The completion handler ignores this result and uses only the tuple, so any bool
                // works.
                return true;
            }, (a, r) =>
            {
                if (a.Item2 != null)
                    a.Item2();
            }, (b) =>
            {
                // Unlike the overload above, this one accepts a null spinner.
                if (spinner != null)
                {
                    spinner.Visible = b;
                }
            }, onProgress: null, arg: Tuple.Create(backgroundOperation, onComplete));
        }

        /// <summary>
        /// Dictionary key for SingleTaskAsync; two keys are equal when both argument and result
        /// types match.
        /// </summary>
        private struct SingleTaskKey : IEquatable<SingleTaskKey>
        {
            public readonly Type ArgType;
            public readonly Type ResultType;

            public SingleTaskKey(Type argType, Type resultType)
            {
                ArgType = argType;
                ResultType = resultType;
            }

            public bool Equals(SingleTaskKey other)
            {
                return ArgType == other.ArgType && ResultType == other.ResultType;
            }

            public override bool Equals(object obj)
            {
                if (obj is null)
                    return false;

                return obj is SingleTaskKey key && Equals(key);
            }

            public override int GetHashCode()
            {
                // unchecked lets the multiplication wrap instead of throwing if the project is
                // compiled with overflow checks.
                unchecked
                {
                    return ((ArgType != null ? ArgType.GetHashCode() : 0) * 397) ^
                           (ResultType != null ? ResultType.GetHashCode() : 0);
                }
            }
        }

    }
}
