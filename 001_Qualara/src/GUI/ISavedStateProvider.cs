using System.Collections.Generic;

namespace Qualara.GUI
{
    /// <summary>
    /// A control that saves and restores its own state when its dialog's state is kept.
    /// </summary>
    public interface ISavedStateProvider
    {
        /// <summary>
        /// Gives the state to keep; true when the states of the child controls are kept too.
        /// </summary>
        bool CollectControlState(out object state);

        void RestoreControlState(object state);
    }

    /// <summary>
    /// The kept value of one control, by its fully qualified name.
    /// </summary>
    public class OneControlState
    {
        public OneControlState()
        {
        }

        public OneControlState(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public object Value { get; set; }
    }

    /// <summary>
    /// The kept values of the controls under one control.
    /// </summary>
    public class ChildControlStates
    {
        public ChildControlStates()
        {
        }

        public ChildControlStates(string anchorControlName)
        {
            AnchorControlName = anchorControlName;
        }

        public string AnchorControlName { get; set; }
        public List<OneControlState> States { get; set; } = new List<OneControlState>();

        public void Add(OneControlState state)
        {
            States.Add(state);
        }
    }

    /// <summary>
    /// Every kept dialog state, as stored in the state file.
    /// </summary>
    public class StoredControlStates
    {
        public List<ChildControlStates> AllControlStates { get; set; } = new List<ChildControlStates>();
    }
}
