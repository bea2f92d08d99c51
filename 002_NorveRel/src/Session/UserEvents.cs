/*
 * Defines the ILogItem types that SessionLogger batches: user events, logged exceptions and
 * performance measurements. UserEvent and the error constructor of ExceptionLogItem stamp the
 * current UTC time. PerformanceItem copies its values from a tracker. The parameterless
 * ExceptionLogItem and PerformanceItem constructors leave every property for the caller or
 * persistence code to fill.
 */
using Qualara.Common;
using System;
using System.Text;

namespace NorveRel.Session
{
    /// <summary>
    /// Represents a user event. 
    /// </summary>
    public class UserEvent : ILogItem
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public UserEvent(UserEventType type, object obj)
        {
            // Only this constructor rejects null. The parameterless constructor and the Object
            // setter both allow it.
            if (obj == null) throw new ArgumentNullException("obj");

            this.Type = type;
            this.Object = obj;
            this.TimeStamp = DateTime.UtcNow;
        }

        /// <summary>
        /// Default constructor (all properties must be initalized if using this constructor)
        /// </summary>
        public UserEvent()
        {
            this.TimeStamp = DateTime.UtcNow;
        }
        

        /// <summary>
        /// Type of user event
        /// </summary>
        public UserEventType Type { get; set; }

        private object obj;
        /// <summary>
        /// Object associated with the event
        /// </summary>
        public object Object { get { return obj; } set { obj = value; } }

        /// <summary>
        /// Text version of the user-object
        /// </summary>
        public string ObjectText 
        {
            get { return obj != null ? obj.ToString() : null; }
            // Stores the string itself as Object, so ObjectText reads back the same text.
            set { this.Object = value; }
            //Needed for persistence
        }

        /// <summary>
        /// Time of the event
        /// </summary>
        public DateTime TimeStamp { get; set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // For example, this gives "User event: <Type> (<text>)", and the parenthesised part is
            // omitted when Object is null.
            sb.Append("User event: ").Append(Type);
            string text = this.ObjectText;
            if (text != null)
            {
                sb.Append(" (").Append(text).Append(")");
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// Represents an exception that was logged
    /// </summary>
    public class ExceptionLogItem : ILogItem
    {
        public Exception Error { get; set; }
        public string Reason { get; set; }
        public string StackTop { get; set; }
        public string StackTrace { get; set; }
        public string ErrorMessage { get; set; }
        public DateTime TimeStamp { get; set; }

        public ExceptionLogItem(Exception error, string reason)
        {
            this.Error = error;
            this.Reason = reason;
            this.TimeStamp = DateTime.UtcNow;

            // With no exception, only Reason and TimeStamp are set.
            if (error == null)
            {
                this.ErrorMessage = null;
                this.StackTrace = null;
                this.StackTop = null;
                return;
            }

            this.StackTrace = error.FullStackTrace();
            // StackTop keeps at most the first 1800 characters of the full trace.
            int len = Math.Min(this.StackTrace.Length, 1800);

            this.ErrorMessage = error.Message;
            if (!string.IsNullOrEmpty(reason))
            {
                this.ErrorMessage = reason + " (" + this.ErrorMessage + ")";
            }
            // Messages of 200 characters or more are cut to 180, so a 250-character message
            // becomes 180 while a 199-character one stays whole.
            if (this.ErrorMessage.Length >= 200)
            {
                this.ErrorMessage = this.ErrorMessage.Substring(0, 180);
            }

            this.StackTop = this.StackTrace.Substring(0, len);
        }

        public ExceptionLogItem()
        {
        }

        public override string ToString()
        {
            // Uses the full trace, not the shortened StackTop.
            return "Exception: " + this.ErrorMessage + "\n" + this.StackTrace;
        }
    }

    /// <summary>
    /// Represents a performance log
    /// </summary>
    public class PerformanceItem : ILogItem
    {
        public string Operation { get; set; }
        public string UserText { get; set; }
        public string ConnectionKey { get; set; }
        public string ApiServerUrl { get; set; }
        public DateTime StartTime { get; set; }
        public Int64 ElapsedMillis { get; set; }

        public PerformanceItem(PerformanceTracker e)
        {
            // Values are copied once at construction, so later changes to the tracker do not show
            // up here.
            Operation = e.Operation;
            UserText = e.UserText;
            ConnectionKey = e.ConnectionKey;
            ApiServerUrl = e.ApiServerUrl;
            StartTime = e.StartTime;
            ElapsedMillis = e.ElapsedMillis;
        }

        public PerformanceItem()
        {
        }

        public override string ToString()
        {
            return "Performance: " + this.Operation + " took " + this.ElapsedMillis + " ms";
        }
    }
}
