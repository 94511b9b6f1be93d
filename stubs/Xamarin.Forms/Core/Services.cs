// Stand-in for Xamarin.Forms: DependencyService, Device, Command/Command<T>, MessagingCenter-free infrastructure attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public enum DependencyFetchTarget { GlobalInstance, NewInstance }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType) { Implementor = implementorType; }
        public Type Implementor { get; }
    }

    public static class DependencyService
    {
        static readonly object gate = new object();
        static readonly List<Type> types = new List<Type>();
        static readonly Dictionary<Type, Type> explicitMap = new Dictionary<Type, Type>();
        static readonly Dictionary<Type, object> globals = new Dictionary<Type, object>();
        static readonly HashSet<Assembly> scanned = new HashSet<Assembly>();

        public static void Register<T>() where T : class => Register(typeof(T));

        public static void Register<T, TImpl>() where T : class where TImpl : class, T
        {
            lock (gate) explicitMap[typeof(T)] = typeof(TImpl);
        }

        static void Register(Type t)
        {
            lock (gate) if (!types.Contains(t)) types.Add(t);
        }

        static void Scan()
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                lock (gate) { if (!scanned.Add(asm)) continue; }
                if (asm.IsDynamic) continue;
                IEnumerable<DependencyAttribute> attrs;
                try { attrs = asm.GetCustomAttributes<DependencyAttribute>().ToList(); } catch { continue; }
                foreach (var a in attrs) Register(a.Implementor);
            }
        }

        public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
        {
            Scan();
            Type impl;
            lock (gate)
            {
                if (fetchTarget == DependencyFetchTarget.GlobalInstance && globals.TryGetValue(typeof(T), out var g)) return (T)g;
                if (!explicitMap.TryGetValue(typeof(T), out impl))
                    impl = types.FirstOrDefault(t => t == typeof(T)) ?? types.FirstOrDefault(t => typeof(T).IsAssignableFrom(t));
                if (impl == null) return null;
                if (fetchTarget == DependencyFetchTarget.NewInstance) return (T)Activator.CreateInstance(impl);
                foreach (var kv in globals) if (kv.Value.GetType() == impl) { globals[typeof(T)] = kv.Value; return (T)kv.Value; }
            }
            var inst = Activator.CreateInstance(impl, true);
            lock (gate)
            {
                foreach (var kv in globals) if (kv.Value.GetType() == impl) { globals[typeof(T)] = kv.Value; return (T)kv.Value; }
                globals[typeof(T)] = inst;
            }
            return (T)inst;
        }

        public static void Reset()
        {
            lock (gate) { types.Clear(); explicitMap.Clear(); globals.Clear(); scanned.Clear(); }
        }
    }

    public enum NamedSize { Default, Micro, Small, Medium, Large, Body, Header, Title, Subtitle, Caption }

    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";

        public static string RuntimePlatform => Android;

        public static void BeginInvokeOnMainThread(Action action) => StandIn.UiThread.Post(action);

        public static double GetNamedSize(NamedSize size, Element targetElement) => GetNamedSize(size, targetElement?.GetType());
        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            switch (size)
            {
                case NamedSize.Micro: return 12;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Header: return 14;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }
    }

    public class Command : ICommand
    {
        readonly Action<object> execute;
        readonly Func<object, bool> canExecute;

        public Command(Action<object> execute) { this.execute = execute ?? throw new ArgumentNullException(nameof(execute)); }
        public Command(Action execute) : this(o => execute()) { if (execute == null) throw new ArgumentNullException(nameof(execute)); }
        public Command(Action<object> execute, Func<object, bool> canExecute) : this(execute) { this.canExecute = canExecute ?? throw new ArgumentNullException(nameof(canExecute)); }

        public event EventHandler CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object parameter) => canExecute == null || canExecute(parameter);
        public void Execute(object parameter) => execute(parameter);
    }

    public sealed class Command<T> : Command
    {
        public Command(Action<T> execute) : base(o => execute(Arg(o)), o => TryArg(o, out _)) { if (execute == null) throw new ArgumentNullException(nameof(execute)); }
        public Command(Action<T> execute, Func<T, bool> canExecute) : base(o => execute(Arg(o)), o => TryArg(o, out var v) && canExecute(v))
        {
            if (execute == null) throw new ArgumentNullException(nameof(execute));
            if (canExecute == null) throw new ArgumentNullException(nameof(canExecute));
        }

        static T Arg(object o) => TryArg(o, out var v) ? v : throw new InvalidCastException($"Command parameter {o} is not a {typeof(T)}");

        static bool TryArg(object parameter, out T value)
        {
            value = default(T);
            if (parameter == null) return !typeof(T).IsValueType || Nullable.GetUnderlyingType(typeof(T)) != null;
            if (parameter is T t) { value = t; return true; }
            if (TypeConversion.TryConvert(parameter, typeof(T), out var o)) { value = (T)o; return true; }
            return false;
        }
    }
}
