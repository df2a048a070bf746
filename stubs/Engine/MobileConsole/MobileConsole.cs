/* Stands in for the MobileConsole debug console: the command base and attribute, the field-cell and
 * toggle bases that src/MobileConsole builds on, and LogConsole, which lists the commands and (for the
 * host) runs one by its name with field values, as a tap in the console would. */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace MobileConsole
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ExecutableCommandAttribute : Attribute
    {
        public string name;

        public ExecutableCommandAttribute(string name = null) { this.name = name; }
    }

    /// <summary>A console command: its public fields are the variables the console edits.</summary>
    public abstract class Command
    {
        public virtual void InitDefaultVariableValue() { }
        public virtual void OnVariableValueLoaded() { }
        public virtual void OnValueChanged(string varName) { }
        public virtual void Execute() { }
    }

    /// <summary>Marks a Range field whose slider moves relative to its value.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class RelativeRangeAttribute : Attribute { }

    public static class TypeExtensions
    {
        public static bool IsNumericType(this Type type)
        {
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Byte: case TypeCode.SByte: case TypeCode.Int16: case TypeCode.UInt16:
                case TypeCode.Int32: case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.UInt64:
                case TypeCode.Single: case TypeCode.Double: case TypeCode.Decimal:
                    return true;
                default:
                    return false;
            }
        }
    }

    public static class LogConsole
    {
        private static readonly Dictionary<string, Command> commands = new Dictionary<string, Command>();

        private static IEnumerable<Type> CommandTypes()
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .Where(t => typeof(Command).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<ExecutableCommandAttribute>() != null);
        }

        /// <summary>The console's command list, by attribute name, from every loaded assembly.</summary>
        public static IEnumerable<string> CommandNames
        {
            get { return CommandTypes().Select(t => t.GetCustomAttribute<ExecutableCommandAttribute>().name); }
        }

        public static void Show() { Debug.Log("[MobileConsole] commands: " + string.Join(", ", CommandNames)); }

        /// <summary>Sets the given fields (each followed by OnValueChanged) and runs the named command; false when unknown.</summary>
        public static bool ExecuteCommand(string name, IDictionary<string, string> values = null)
        {
            Command command;
            if (!commands.TryGetValue(name, out command))
            {
                var type = CommandTypes().FirstOrDefault(t => t.GetCustomAttribute<ExecutableCommandAttribute>().name == name);
                if (type == null) return false;
                command = (Command)Activator.CreateInstance(type);
                command.InitDefaultVariableValue();
                command.OnVariableValueLoaded();
                commands[name] = command;
            }
            if (values != null)
                foreach (var pair in values)
                {
                    var field = command.GetType().GetField(pair.Key) ?? throw new ArgumentException(name + " has no field " + pair.Key);
                    var ft = field.FieldType;
                    field.SetValue(command, ft.IsEnum ? Enum.Parse(ft, pair.Value, true) : Convert.ChangeType(pair.Value, ft, System.Globalization.CultureInfo.InvariantCulture));
                    command.OnValueChanged(pair.Key);
                }
            command.Execute();
            return true;
        }
    }
}

namespace MobileConsole.UI
{
    /// <summary>A console row that edits one field of a command.</summary>
    public class BaseFieldCell : MonoBehaviour
    {
        protected FieldInfo _fieldInfo;
        protected object _command;

        public virtual void ParseData() { }

        protected virtual void OnValueChanged()
        {
            var command = _command as Command;
            if (command != null) command.OnValueChanged(_fieldInfo.Name);
        }

        protected virtual void SetName(string name) { }

        public virtual void SetHeaderOffset(float offset) { }
    }

    public class RelativeSlider : Slider
    {
        public bool useRelative;
    }

    /// <summary>A log-type filter toggle: the console only writes its state and count label.</summary>
    public abstract class ILogToggle : MonoBehaviour
    {
        public abstract bool isOn { set; }
        public abstract string text { set; }
    }
}
