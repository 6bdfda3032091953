// Stand-in for the host application's core services: projects and undo, the log (printed to
// standard output), the option store (kept in memory with the add-in's defaults), display units
// and the view's screen tips and button images.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

namespace ABB.Robotics.RobotStudio
{
    public class ProjectObject
    {
    }

    public class UndoContext
    {
        public void AppendToUndoStep(ProjectObject obj) { }

        public void EndUndoStep() { }
    }

    public class Project : ProjectObject
    {
        public static Project ActiveProject { get; set; }

        public static UndoContext UndoContext { get; } = new UndoContext();
    }

    public enum LogMessageSeverity { Information, Warning, Error }

    public class LogMessage
    {
        public LogMessage(string text, LogMessageSeverity severity) : this(text, null, severity) { }

        public LogMessage(string text, string category, LogMessageSeverity severity)
        {
            Text = text;
            Category = category;
            Severity = severity;
        }

        public string Text { get; }
        public string Category { get; }
        public LogMessageSeverity Severity { get; }

        public override string ToString() => "[" + Severity + "] " + (Category != null ? Category + ": " : "") + Text;
    }

    public class ExceptionLogMessage : LogMessage
    {
        public ExceptionLogMessage(string text, Exception ex) : base(text + ": " + ex.Message, LogMessageSeverity.Error) { }
    }

    public static class Logger
    {
        /// <summary>
        /// Prints to standard output in this stub, whereas RobotStudio shows the message in its
        /// Output window.
        /// </summary>
        public static void AddMessage(LogMessage message)
        {
            Console.WriteLine(message);
        }
    }

    public enum BuiltinQuantity { None, Length, Angle }

    public class SectionChangedEventArgs : EventArgs
    {
        public SectionChangedEventArgs(string section) { Section = section; }

        public string Section { get; }
    }

    public delegate void SectionChangedEventHandler(object sender, SectionChangedEventArgs e);

    /// <summary>The host's option values, in SI units (seconds, radians, metres).</summary>
    public static class Options
    {
        private static readonly Dictionary<string, object> _values = new Dictionary<string, object>
        {
            { "RobotStudioOnline/OnlineMonitor.UpdateRate", 0.5 },
            { "RobotStudioOnline/OnlineMonitor.WarningLimitRevolute", 0.1745 },
            { "RobotStudioOnline/OnlineMonitor.ErrorLimitRevoltue", 0.0873 },
            { "RobotStudioOnline/OnlineMonitor.WarningLimitPrismatic", 0.1 },
            { "RobotStudioOnline/OnlineMonitor.ErrorLimitPrismatic", 0.05 },
            { "RobotStudioOnline/OnlineMonitor.WarningSingularityAxisFive", 0.0873 },
        };

        public static event EventHandler Changed;

        public static event SectionChangedEventHandler SectionChanged;

        public static object GetValue(string section, string name)
        {
            object value;
            return _values.TryGetValue(section + "/" + name, out value) ? value : null;
        }

        public static void SetValue(string section, string name, object value)
        {
            _values[section + "/" + name] = value;
            Changed?.Invoke(null, EventArgs.Empty);
            SectionChanged?.Invoke(null, new SectionChangedEventArgs(section));
        }
    }
}

namespace ABB.Robotics.RobotStudio.Diagnostics
{
    public static class ApplicationLogger
    {
        public static void LogException(Exception ex, bool showMessage = true)
        {
            Console.WriteLine("[Exception] " + ex.GetType().Name + ": " + ex.Message);
        }
    }
}

namespace ABB.Robotics.RobotStudio.Quantity
{
    public class MeasuringUnit
    {
        private readonly double _factor;

        public MeasuringUnit(string displayName, double factor)
        {
            DisplayName = displayName;
            _factor = factor;
        }

        public string DisplayName { get; }

        public string ConvertFromSIToDisplayString(double value) => (value * _factor).ToString("0.00", CultureInfo.InvariantCulture);
    }

    public static class Angle
    {
        /// <summary>
        /// The unit is fixed to degrees here, and Length below is fixed to millimetres, whereas
        /// RobotStudio takes the active units from the user's unit options.
        /// </summary>
        public static MeasuringUnit ActiveMeasuringUnit { get; } = new MeasuringUnit("deg", 180 / System.Math.PI);
    }

    public static class Length
    {
        public static MeasuringUnit ActiveMeasuringUnit { get; } = new MeasuringUnit("mm", 1000);
    }
}

namespace ABB.Robotics.RobotStudio.UI
{
    public class ScreenTipManager
    {
        public ScreenTipManager(ABB.Robotics.RobotStudio.Stations.Forms.GraphicControl control) { }
    }

    public static class Images
    {
        public static Bitmap Robot { get; } = new Bitmap(24, 24);

        public static Bitmap Refresh { get; } = new Bitmap(24, 24);
    }
}
