// Stand-in for Xamarin.Forms: Effect, RoutingEffect, effect resolution by "Group.Id" ([assembly: ResolutionGroupName] + [assembly: ExportEffect]) and the attributes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResolutionGroupNameAttribute : Attribute
    {
        public ResolutionGroupNameAttribute(string name) { ShortName = name; }
        public string ShortName { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportEffectAttribute : Attribute
    {
        public ExportEffectAttribute(Type effectType, string uniqueName)
        {
            if (uniqueName.Contains(".")) throw new ArgumentException("uniqueName must not contain a .");
            Type = effectType; Id = uniqueName;
        }
        public Type Type { get; }
        public string Id { get; }
    }

    public abstract class Effect
    {
        public static Func<string, Effect> ResolveHook;
        static readonly Dictionary<string, Type> exported = new Dictionary<string, Type>();
        static readonly HashSet<Assembly> scanned = new HashSet<Assembly>();

        protected Effect() { }

        public Element Element { get; set; }
        public bool IsAttached { get; private set; }
        public string ResolveId { get; set; }

        protected abstract void OnAttached();
        protected abstract void OnDetached();

        public virtual void SendAttached()
        {
            if (IsAttached) return;
            OnAttached();
            IsAttached = true;
        }

        public virtual void SendDetached()
        {
            if (!IsAttached) return;
            OnDetached();
            IsAttached = false;
        }

        public virtual void SendOnElementPropertyChanged(PropertyChangedEventArgs args) { }

        public static Effect Resolve(string name)
        {
            Effect result = ResolveHook?.Invoke(name);
            if (result == null)
            {
                Type t;
                lock (exported)
                {
                    Scan();
                    exported.TryGetValue(name, out t);
                }
                if (t != null) result = (Effect)Activator.CreateInstance(t, true);
            }
            result = result ?? new NullEffect();
            result.ResolveId = name;
            return result;
        }

        static void Scan()
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm.IsDynamic || !scanned.Add(asm)) continue;
                try
                {
                    var exports = asm.GetCustomAttributes<ExportEffectAttribute>().ToList();
                    if (exports.Count == 0) continue;
                    var group = asm.GetCustomAttribute<ResolutionGroupNameAttribute>()?.ShortName ?? "Xamarin";
                    foreach (var e in exports) exported[group + "." + e.Id] = e.Type;
                }
                catch { }
            }
        }
    }

    internal sealed class NullEffect : Effect
    {
        protected override void OnAttached() { }
        protected override void OnDetached() { }
    }

    public class RoutingEffect : Effect
    {
        protected RoutingEffect(string effectId) { Inner = Resolve(effectId); ResolveId = effectId; }
        public Effect Inner { get; }

        protected override void OnAttached() { }
        protected override void OnDetached() { }

        public override void SendAttached() { if (Inner != null) Inner.Element = Element; Inner?.SendAttached(); base.SendAttached(); }
        public override void SendDetached() { Inner?.SendDetached(); base.SendDetached(); }
        public override void SendOnElementPropertyChanged(PropertyChangedEventArgs args) => Inner?.SendOnElementPropertyChanged(args);
    }
}
