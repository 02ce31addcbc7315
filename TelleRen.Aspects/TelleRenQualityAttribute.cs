/*
 * A PostSharp method-boundary aspect that times each call of the methods it decorates, warns when
 * a call runs past its time limit or returns more results than allowed, logs starts and finishes
 * according to a log mode, and can log and replace unhandled exceptions. A profile chosen in the
 * constructor sets the defaults, and the named properties can override them. These settings are
 * serialized with the aspect, while the method name, description and debug handler are resolved
 * again in RuntimeInitialize. On each call OnEntry stores a QualityExecutionTag with a running
 * stopwatch in args.MethodExecutionTag, and OnExit and OnException both pass it to ActionFinish,
 * whose flag makes the reporting happen once. Reports go to the debugger output and out as
 * RedSupportEvent events, and with a debugger attached each issue also goes to the handler named
 * by the assembly's TelleRenQualityConfigurationAttribute.
 */
namespace TelleRen.Aspects
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;
    using PostSharp.Aspects;
    using PostSharp.Extensibility;
    using RedSupport1.Shared;
    using RedSupport1.Shared.StandardEnums;

    /// <summary>
    /// Serializable lets PostSharp store the configured instance at build time and restore it at
    /// run time; the NonSerialized fields below do not survive that and are filled in by
    /// RuntimeInitialize.
    /// </summary>
    [Serializable]
    [MulticastAttributeUsage(AllowMultiple = false)]
    public class TelleRenQualityAttribute : OnMethodBoundaryAspect
    {
        private readonly long _id;

        private static long _nextId;

        /// <summary>
        /// Null means no time limit; the TimeLimitMs setter turns 0 into null.
        /// </summary>
        private double? _timeLimitMs;

        private bool _autoLogExceptions;

        private bool _keepInnerExceptionOnAutoThrow;

        private bool _autoRethrowExceptions;

        /// <summary>
        /// Null, or a value of zero or less, turns the result-count check in ActionFinish off.
        /// </summary>
        private long? _maxResults;

        private MethodLogMode _logMode;

        private Type _autoExceptionType;

        private Type _safeExceptionBaseType;

        [NonSerialized]
        private string _methodName;

        /// <summary>
        /// Static HandleDebugTimeQualityIssue method from the assembly's configuration attribute;
        /// null when none is configured, which makes BreakOnIssue throw under a debugger.
        /// </summary>
        [NonSerialized]
        private MethodBase _qualityIssueHandler;

        /// <summary>
        /// The description for the current method, if we can obtain one
        /// </summary>
        [NonSerialized]
        private string _description;
        
        private bool _giveUserEventId;

        private TelleRenQualityAttribute()
        {
            // Each instance takes the next value of the static counter shared by all instances.
            _id = _nextId++;
        }

        /// <summary>
        /// Configure quality checking for a particular method
        /// </summary>
        public TelleRenQualityAttribute(QualityProfile profile = QualityProfile.Default)
            : this()
        {
            // The profiles differ only in time limit, start logging, result cap, keeping the inner
            // exception and rethrowing; all use BackendException both as the replacement type and
            // as the type that passes through unchanged.
            switch (profile)
            {
                case QualityProfile.WebController:
                    _timeLimitMs = 200.0; // Consider raising an event if exceeded
                    _autoLogExceptions = true; // normally fires an event
                    _logMode = MethodLogMode.Start;
                    _maxResults = 100L; // should never be exceeded for web results, to avoid huge results being sent to browser
                    _keepInnerExceptionOnAutoThrow = true;
                    _autoRethrowExceptions = true;
                    _autoExceptionType = typeof(BackendException);
                    _safeExceptionBaseType = typeof(BackendException);
                    break;

                case QualityProfile.ApiController:
                    _timeLimitMs = 200.0; // Consider raising an event if exceeded
                    _autoLogExceptions = true; // normally fires an event
                    _logMode = MethodLogMode.None;
                    _maxResults = 100L; // should never be exceeded for web results, to avoid huge results being sent to browser
                    _keepInnerExceptionOnAutoThrow = true;
                    _autoRethrowExceptions = true;
                    _autoExceptionType = typeof(BackendException);
                    _safeExceptionBaseType = typeof(BackendException);
                    break;
                 
                case QualityProfile.BusinessLogic:
                    _timeLimitMs = 200.0; // Consider raising an event if exceeded
                    _autoLogExceptions = true; // normally fires an event
                    _logMode = MethodLogMode.None;
                    _maxResults = 100L;
                    _keepInnerExceptionOnAutoThrow = false;
                    _autoRethrowExceptions = true;
                    _autoExceptionType = typeof(BackendException);
                    _safeExceptionBaseType = typeof(BackendException);
                    break;

                // Default allows 50 ms, has no result cap and, after logging, lets exceptions
                // propagate as they are.
                case QualityProfile.Default:
                    _timeLimitMs = 50.0; // Consider raising an event if exceeded
                    _autoLogExceptions = true; // normally fires an event
                    _logMode = MethodLogMode.None;
                    _maxResults = null;
                    _keepInnerExceptionOnAutoThrow = false;
                    _autoRethrowExceptions = false;
                    _autoExceptionType = typeof(BackendException);
                    _safeExceptionBaseType = typeof(BackendException);
                    break;
                    
                // Reached only for a value cast from an integer outside the enum.
                default:
                    throw new ArgumentOutOfRangeException("profile");
            }
        }

        /// <summary>
        /// Invoked only once for each method, at runtime before the method is invoked for the first time. 
        /// </summary>
        public override void RuntimeInitialize(MethodBase method)
        {
            // Resolved here at run time because these fields are NonSerialized.
            _methodName = GetMethodTypeAndName(method);
            // The description ends up in the message of a replacement exception thrown by
            // OnException.
            _description = GetDescription(method) ?? method.Name; // remember any description attribute
            _qualityIssueHandler = GetDebugTimeHandler(method);
        }

        private static string GetMethodTypeAndName(MethodBase method)
        {
            if (method.DeclaringType != null)
            {
                return method.DeclaringType.Name + "." + method.Name;   
            }
            
            return method.Name;
        }

        private static string GetDescription(MethodBase method)
        {
            // FirstOrDefault gives null when the method has no DescriptionAttribute, so
            // RuntimeInitialize falls back to the method name.
            var descAttr = method.GetCustomAttributes(typeof(DescriptionAttribute)).FirstOrDefault() as DescriptionAttribute;

            if (descAttr == null)
            {
                return null;
            }

            return descAttr.Description;
        }

        private static MethodInfo GetDebugTimeHandler(MethodBase method)
        {
            MethodInfo result = null;

            if (method.DeclaringType != null)
            {
                // The configuration is read from the assembly that declares the decorated method;
                // without the attribute the result stays null.
                var config = method.DeclaringType.Assembly.GetCustomAttributes(typeof(TelleRenQualityConfigurationAttribute), false).SingleOrDefault() as TelleRenQualityConfigurationAttribute;

                if (config != null)
                {
                    Type type = config.ConfigurationType;
                    // GetMethod returns null when the configured type has no public static method
                    // of that name.
                    result = type.GetMethod("HandleDebugTimeQualityIssue", BindingFlags.Public | BindingFlags.Static);
                }    
            }
   
            return result;
        }

        public bool GiveUserEventId
        {
            get
            {
                return _giveUserEventId;
            }

            set
            {
                _giveUserEventId = value;
            }
        }


        /// <summary>
        /// Exceptions of this type, or derived from it, pass through OnException without being
        /// replaced.
        /// </summary>
        public Type SafeExceptionBaseType
        {
            get
            {
                return _safeExceptionBaseType;
            }

            set
            {
                _safeExceptionBaseType = value;
            }
        }

        /// <summary>
        /// When false, OnException only logs and the original exception propagates; only the
        /// Default profile starts with this off.
        /// </summary>
        public bool AutoRethrowExpeptions
        {
            get
            {
                return _autoRethrowExceptions;
            }

            set
            {
                _autoRethrowExceptions = value;
            }
        }

        public bool KeepInnerExceptionOnAutoThrow
        {
            get { return _keepInnerExceptionOnAutoThrow; }
            set { _keepInnerExceptionOnAutoThrow = value; }
        }

        /// <summary>
        /// The type must have a public (string, Exception) or (string) constructor, whichever
        /// KeepInnerExceptionOnAutoThrow selects.
        /// </summary>
        public Type AutoExceptionType
        {
            get
            {
                return _autoExceptionType;
            }

            set
            {
                _autoExceptionType = value;
            }
        }

        /// <summary>
        /// Reading throws InvalidOperationException when no cap is set, as under the Default
        /// profile.
        /// </summary>
        public long MaxResults
        {
            get
            {
                return _maxResults.Value;
            }

            set
            {
                _maxResults = value;
            }
        }

        public double TimeLimitMs
        {
            get
            {
                return _timeLimitMs.Value;
            }

            set
            {
                // Zero is stored as null, turning the time check off; reading TimeLimitMs
                // afterwards throws InvalidOperationException.
                _timeLimitMs = value == 0.0d ? default(double?) : value;
            }
        }

        public bool AutoLogExceptions
        {
            get
            {
                return _autoLogExceptions;
            }

            set
            {
                _autoLogExceptions = value;
            }
        }

        public MethodLogMode LogMode
        {
            get
            {
                return _logMode;
            }

            set
            {
                _logMode = value;
            }
        }

        /// <summary>
        /// Method invoked before the execution of the method to which the current
        ///             custom attribute instance in applied.
        /// </summary>
        /// <param name="args">
        /// Event arguments specifying which method
        ///             is being executed, with which parameters, etc.
        /// </param>
        public override void OnEntry(MethodExecutionArgs args)
        {
            // Start is logged for Start, StartAndFinish and StartAndFinishWithTiming only.
            if (_logMode == MethodLogMode.Start || _logMode == MethodLogMode.StartAndFinish || _logMode == MethodLogMode.StartAndFinishWithTiming)
            {
                var msg = string.Format("Method starting: {0}({1})", _methodName, SummariseArguments(args));

                Debugger.Log(0, "QA", msg + "\n");
                new RedSupportEvent().SetText(msg).Classify(EventLevel.Information, EventType.DataProcess).Fire();
            }

            var tag = new QualityExecutionTag { Timer = new Stopwatch() };

            // Timing state lives in the per-call tag, not in the aspect's fields, which every call
            // of the same method shares.
            args.MethodExecutionTag = tag;   

            // Started last so the start logging above is not counted in the duration.
            tag.Timer.Start();
        }

        /// <summary>
        /// Method executed <b>after</b> the body of methods to which this aspect is applied,
        /// even when the method exists with an exception (this method is invoked by
        /// the <see cref="M:System.Runtime.CompilerServices.RuntimeHelpers.ExecuteCodeWithGuaranteedCleanup(System.Runtime.CompilerServices.TryCode,System.Runtime.CompilerServices.CleanupCode,System.Object)"/> method).
        /// </summary>
        /// <param name="args">
        /// Event arguments specifying which method
        ///             is being executed and which are its arguments.
        /// </param>
        public override void OnExit(MethodExecutionArgs args)
        {
            // On a failing call OnException may already have run ActionFinish; the tag's flag then
            // makes this call return early.
            this.ActionFinish(args);
        }

        public override void OnException(MethodExecutionArgs args)
        {
            // Called first so time and result checks are still reported when the method fails.
            this.ActionFinish(args);

            // Generated even when logging is off; the same reference goes into the log line and
            // the replacement message so a user-facing error can be matched to the log. With the
            // defaults it is five lowercase letters alternating consonant and vowel, then three
            // digits, such as kafeb123.
            var problemReference = IdGenerator.Generate(); // for base exception

            if (_autoLogExceptions)
            {
                var msg = string.Format("[QA:EXCP] {0} - Unhandled exception in {1}({2}): {3}",
                    problemReference,
                    this._methodName,
                    SummariseArguments(args),
                    args.Exception.Message);

                Debug.WriteLine(msg);

                new RedSupportEvent(args.Exception)
                    .SetText(msg)
                    .Classify(EventLevel.Error, EventType.UnhandledException)
                    .Fire();
            }

            // When this is off, or the exception is already of the safe type, OnException returns
            // and the original exception propagates as before.
            if (_autoRethrowExceptions)
            {
                var alreadySafe = _safeExceptionBaseType.IsInstanceOfType(args.Exception);

                if (!alreadySafe)
                {
                    // With description "Load orders" and reference kafeb123 this reads "Failed:
                    // Load orders - problem reference kafeb123".
                    string newMessage = string.Format("Failed: {0} - problem reference {1}", _description, problemReference);

                    Exception finalException;
                    if (this._keepInnerExceptionOnAutoThrow)
                    {
                        // Activator throws MissingMethodException instead if the type lacks a
                        // public (string, Exception) constructor.
                        finalException = (Exception)Activator.CreateInstance(_autoExceptionType, newMessage, args.Exception);
                    }
                    else
                    {
                        // Only the message is carried over; the original exception is left out,
                        // and only its reference appears in the text.
                        finalException = (Exception)Activator.CreateInstance(_autoExceptionType, newMessage);
                    }

                    throw finalException;
                }
            }
        }

        /// <summary>
        /// Executed once when a method finishes.  Reports when the time limit or the maximum number
        /// of results was exceeded, and logs the finish if the log mode asks for it.
        /// </summary>
        /// <param name="args"></param>
        private void ActionFinish(MethodExecutionArgs args)
        {
            // Put there by OnEntry for this call.
            var tag = (QualityExecutionTag)args.MethodExecutionTag;

            if (tag.FinishActioned)
            {
                return; // avoid double-reporting if both exception and exit both called
            }

            // Set before reporting, so a second call returns early even if the reporting below
            // throws.
            tag.FinishActioned = true;

            // ElapsedMilliseconds is whole milliseconds, so the {2:0.0} format always ends in .0.
            var duration = tag.Timer.ElapsedMilliseconds;

            // The comparison is strict: 200 ms against a 200 ms limit is not over time.
            var overTime = _timeLimitMs.HasValue && duration > _timeLimitMs.GetValueOrDefault();
            // All four modes that include a finish log it the same way here; None and Start report
            // only problems.
            var logFinishTime = this._logMode == MethodLogMode.Finish || this._logMode == MethodLogMode.StartAndFinish || this._logMode == MethodLogMode.FinishWithTiming || this._logMode == MethodLogMode.StartAndFinishWithTiming;

            if (overTime)
            {
                // Placeholder {4} holds the prefix, so with a 200 ms limit, no finish logging and
                // a 250 ms call of Orders.Get(5) returning null this reads "[QA:TIME] Time limit
                // exceeded - is 200ms: Orders.Get(5) - 250.0ms, result null".
                var message = string.Format("{4}: {0}({1}) - {2:0.0}ms, result {3}",
                    this._methodName,
                    SummariseArguments(args),
                    duration,
                    SummariseObject(args.ReturnValue),
                    (logFinishTime ? "[QA:TIME] Method " + (args.Exception != null ? "failed" : "finished") + " outside of time limit of " : "[QA:TIME] Time limit exceeded - is ") + this._timeLimitMs + "ms");
                Debugger.Log(0, "QA", message + "\n");

                new RedSupportEvent()
                    .SetText(message)
                    .Classify(EventLevel.WarningExpected, EventType.Timeout)
                    .Fire();

                // Runs after the event is fired, so the issue is recorded even if BreakOnIssue
                // throws.
                this.BreakOnIssue(message);
            }
            else if (logFinishTime)
            {
                // An over-time call is reported only by the warning above, so one call never logs
                // both messages.
                var message = string.Format("Method finished: {0}({1}) - {2:0.0}ms, result {3}",
                  this._methodName,
                  SummariseArguments(args),
                  duration,
                  SummariseObject(args.ReturnValue));
                Debugger.Log(0, "QA", message + "\n");

                new RedSupportEvent()
                    .SetText(message)
                    .Classify(EventLevel.Information, EventType.DataProcess)
                    .Fire();
            }

            // Runs whether or not the call was over time; a List of 150 items against a cap of 100
            // fails.
            var resultCountOk = !this._maxResults.HasValue || this._maxResults <= 0 || GetNumResults(args.ReturnValue) <= this._maxResults;

            if (!resultCountOk)
            {
                // Reads like "[QA:MAXR] Method num results exceeded maximum of 100: Orders.List()
                // - 12.0ms, result List`1[150]".
                var message = string.Format("[QA:MAXR] Method num results exceeded maximum of {4}: {0}({1}) - {2:0.0}ms, result {3}",
                   this._methodName,
                   SummariseArguments(args),
                   duration,
                   SummariseObject(args.ReturnValue),
                   this._maxResults);

                Debugger.Log(0, "QA", message + "\n");
                new RedSupportEvent()
                    .SetText(message)
                    .Classify(EventLevel.WarningExpected, EventType.DataTransfer)
                    .Fire();

                this.BreakOnIssue(message);
            }
        }

        private void BreakOnIssue(string reason)
        {
            // Without a debugger, issues are only logged and the call goes on.
            if (Debugger.IsAttached)
            {
                if (this._qualityIssueHandler == null)
                {
                    // Thrown from inside the aspect, so it reaches the caller of the decorated
                    // method.
                    throw new TelleRenQualityException("You have a debugger attached but haven't set up a quality handler class.  Add a TelleRenQualityConfiguration attribute to your assembly and point it at a class with a method with this signature: public static void HandleDebugTimeQualityIssue(string issueDetails)");
                }

                // Null target because the handler was looked up as a static method.
                _qualityIssueHandler.Invoke(null, new object[] { reason });
            }
        }

        /// <summary>
        /// Null counts 0, a string 1 rather than its length, an ICollection its Count, and anything
        /// else, including an IEnumerable that is not an ICollection, 1.
        /// </summary>
        private static int GetNumResults(object obj)
        {
            if (obj == null)
            {
                return 0;
            }

            if (obj is string)
            {
                return 1;
            }

            if (obj is System.Collections.ICollection)
            {
                return ((System.Collections.ICollection)obj).Count;
            }

            return 1;
        }

        /// <summary>
        /// Display a summary of a method's arguments for diagnostic purposes
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private static string SummariseArguments(MethodExecutionArgs args)
        {
            // Arguments are joined with a bare comma, so (5, "abc") shows as 5,"abc".
            return string.Join(",", args.Arguments.Select(SummariseObject));
        }

        /// <summary>
        /// Display a reasonable amount of information on an object passed as an argument or return type,
        /// avoiding enumerating many records if we can help it
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private static string SummariseObject(object obj)
        {
            if (obj == null)
            {
                return "null";
            }

            // Strings are handled first so they get quotes; a 30-character string shows as its
            // first 17 characters plus "...".
            if (obj is string)
            {
                return "\"" + Limit((string)obj, 20) + "\"";
            }

            var numResults = GetNumResults(obj);

            // Collections with a count other than one, empty ones included, show as type name and
            // count, such as List`1[0], without enumerating; a one-item collection falls through
            // to ToString.
            if (numResults != 1)
            {
                return obj.GetType().Name + "[" + numResults + "]";
            }

            return Limit(obj.ToString(), 20);
        }

        private static string Limit(string s, int maxLength)
        {
            if (s.Length > maxLength)
            {
                // Requires maxLength of at least 3, or Substring gets a negative length.
                return s.Substring(0, maxLength - 3) + "...";
            }

            // Strings of maxLength or fewer come back unchanged, so the result never exceeds
            // maxLength.
            return s;
        }
    }
}
