// Stand-in for Xamarin.Forms: Style/Setter, triggers applied and undone as their conditions change, behaviors and visual states.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    public interface IAttachedObject
    {
        void AttachTo(BindableObject bindable);
        void DetachFrom(BindableObject bindable);
    }

    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
        public string TargetName { get; set; }

        /// <summary>
        /// TargetName is ignored here, so the value always lands on target itself; Xamarin.Forms
        /// looks the name up from target and sets the element it finds instead.
        /// </summary>
        internal void ApplyAsTrigger(BindableObject target, object owner) => target.SetTriggerValue(Property, owner, ValueFor(target));

        // a setter's value for one target: resources are looked up from it, bindings read its BindingContext
        internal object ValueFor(BindableObject target)
        {
            if (Value is Xaml.DynamicResource d) return ResourceLookup.TryFind(target, d.Key, out var v) ? v : null;
            if (Value is BindingBase b) return BindingExpression.Evaluate(b, target.BindingContext);
            return Value;
        }
        internal void UnApplyTrigger(BindableObject target, object owner) => target.ClearTriggerValue(Property, owner);
    }

    [ContentProperty("Setters")]
    public sealed class Style
    {
        /// <summary>
        /// A null targetType is stored as is in this stub, whereas Xamarin.Forms throws
        /// ArgumentNullException here.
        /// </summary>
        public Style(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; }
        public Style BasedOn { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();

        IEnumerable<Setter> AllSetters() => (BasedOn?.AllSetters() ?? Enumerable.Empty<Setter>()).Concat(Setters);

        internal void Apply(BindableObject target)
        {
            foreach (var s in AllSetters())
            {
                if (s.Value is BindingBase binding) target.SetBinding(s.Property, binding);
                else if (s.Value is Xaml.DynamicResource d) target.SetDynamicResource(s.Property, d.Key);
                else target.SetStyleValue(s.Property, s.Value);
            }
        }

        internal void UnApply(BindableObject target)
        {
            foreach (var s in AllSetters()) target.ClearStyleValue(s.Property);
        }
    }

    public abstract class TriggerAction
    {
        internal TriggerAction(Type associatedType) { AssociatedType = associatedType; }
        protected Type AssociatedType { get; }
        protected abstract void Invoke(object sender);
        internal void DoInvoke(object sender) => Invoke(sender);
    }

    public abstract class TriggerAction<T> : TriggerAction where T : BindableObject
    {
        protected TriggerAction() : base(typeof(T)) { }
        protected override void Invoke(object sender) => Invoke((T)sender);
        protected abstract void Invoke(T sender);
    }

    public abstract class TriggerBase : BindableObject, IAttachedObject
    {
        readonly List<BindableObject> _attached = new List<BindableObject>();
        readonly Dictionary<BindableObject, bool> _state = new Dictionary<BindableObject, bool>();

        internal TriggerBase(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; }
        public bool IsSealed { get; private set; }
        internal virtual IList<Setter> SettersInternal => null;
        internal virtual IEnumerable<Condition> ConditionsInternal => Enumerable.Empty<Condition>();

        /// <summary>
        /// There is no null or TargetType check here, so any bindable is attached; Xamarin.Forms
        /// throws InvalidOperationException when the bindable is not an instance of TargetType.
        /// </summary>
        public void AttachTo(BindableObject bindable)
        {
            IsSealed = true;
            if (_attached.Contains(bindable)) return;
            _attached.Add(bindable);
            OnAttachedTo(bindable);
        }

        public void DetachFrom(BindableObject bindable)
        {
            if (!_attached.Remove(bindable)) return;
            OnDetachingFrom(bindable);
        }

        internal virtual void OnAttachedTo(BindableObject bindable)
        {
            _state[bindable] = false;
            foreach (var c in ConditionsInternal) c.Attach(bindable, this);
            Evaluate(bindable);
        }

        internal virtual void OnDetachingFrom(BindableObject bindable)
        {
            foreach (var c in ConditionsInternal) c.Detach(bindable);
            if (_state.TryGetValue(bindable, out var on) && on) foreach (var s in SettersInternal ?? new List<Setter>()) s.UnApplyTrigger(bindable, this);
            _state.Remove(bindable);
        }

        internal void Evaluate(BindableObject bindable)
        {
            if (!_state.TryGetValue(bindable, out var was)) return;
            bool now = ConditionsInternal.All(c => c.IsTrue(bindable));
            if (now == was) return;
            _state[bindable] = now;
            foreach (var s in SettersInternal ?? new List<Setter>())
                if (now) s.ApplyAsTrigger(bindable, this); else s.UnApplyTrigger(bindable, this);
        }
    }

    public abstract class Condition
    {
        internal Condition() { }
        internal abstract void Attach(BindableObject bindable, TriggerBase owner);
        internal abstract void Detach(BindableObject bindable);
        internal abstract bool IsTrue(BindableObject bindable);

        // compares a bound value with a XAML value such as "True" or "2"
        internal static bool ValueEquals(object actual, object expected)
        {
            if (Equals(actual, expected)) return true;
            if (actual == null || expected == null) return false;
            if (expected is string s)
            {
                try { return Equals(actual, TypeConversion.ConvertTo(s, actual.GetType())); }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is ArgumentException || e is OverflowException) { }
                return string.Equals(actual.ToString(), s, StringComparison.OrdinalIgnoreCase);
            }
            try { return Equals(TypeConversion.ConvertTo(expected, actual.GetType()), actual); }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is ArgumentException || e is OverflowException) { return false; }
        }
    }

    public sealed class BindingCondition : Condition
    {
        static int s_count;
        BindableProperty _bound;
        public BindingBase Binding { get; set; }
        public object Value { get; set; }

        internal override void Attach(BindableObject bindable, TriggerBase owner)
        {
            if (_bound == null)
                _bound = BindableProperty.CreateAttached("Bound" + s_count++, typeof(object), typeof(BindingCondition), null,
                    propertyChanged: (b, o, n) => Owners(b));
            _owners[bindable] = owner;
            if (Binding != null) bindable.SetBinding(_bound, Binding);
        }

        readonly Dictionary<BindableObject, TriggerBase> _owners = new Dictionary<BindableObject, TriggerBase>();
        void Owners(BindableObject b) { if (_owners.TryGetValue(b, out var t)) t.Evaluate(b); }

        internal override void Detach(BindableObject bindable)
        {
            _owners.Remove(bindable);
            if (_bound != null) { bindable.RemoveBinding(_bound); bindable.ClearValue(_bound); }
        }

        internal override bool IsTrue(BindableObject bindable) => ValueEquals(bindable.GetValue(_bound), Value);
    }

    [ContentProperty("Setters")]
    public sealed class DataTrigger : TriggerBase
    {
        readonly BindingCondition _condition = new BindingCondition();
        public DataTrigger(Type targetType) : base(targetType) { }
        public BindingBase Binding { get => _condition.Binding; set => _condition.Binding = value; }
        public object Value { get => _condition.Value; set => _condition.Value = value; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        internal override IList<Setter> SettersInternal => Setters;
        internal override IEnumerable<Condition> ConditionsInternal => new[] { _condition };
    }

    [ContentProperty("Setters")]
    public sealed class MultiTrigger : TriggerBase
    {
        public MultiTrigger(Type targetType) : base(targetType) { }
        public IList<Condition> Conditions { get; } = new List<Condition>();
        public IList<Setter> Setters { get; } = new List<Setter>();
        internal override IList<Setter> SettersInternal => Setters;
        internal override IEnumerable<Condition> ConditionsInternal => Conditions;
    }

    [ContentProperty("Actions")]
    public sealed class EventTrigger : TriggerBase
    {
        readonly Dictionary<BindableObject, Delegate> _handlers = new Dictionary<BindableObject, Delegate>();
        public EventTrigger() : base(typeof(BindableObject)) { }
        public IList<TriggerAction> Actions { get; } = new List<TriggerAction>();
        public string Event { get; set; }

        internal override void OnAttachedTo(BindableObject bindable)
        {
            var ev = bindable.GetType().GetEvent(Event, BindingFlags.Public | BindingFlags.Instance);
            if (ev == null) throw new InvalidOperationException($"No event {Event} on {bindable.GetType().Name}");
            var invoke = ev.EventHandlerType.GetMethod("Invoke");
            var ps = invoke.GetParameters().Select(p => System.Linq.Expressions.Expression.Parameter(p.ParameterType)).ToArray();
            Action fire = () => { foreach (var a in Actions) a.DoInvoke(bindable); };
            var body = System.Linq.Expressions.Expression.Invoke(System.Linq.Expressions.Expression.Constant(fire));
            var handler = System.Linq.Expressions.Expression.Lambda(ev.EventHandlerType, body, ps).Compile();
            ev.AddEventHandler(bindable, handler);
            _handlers[bindable] = handler;
        }

        internal override void OnDetachingFrom(BindableObject bindable)
        {
            if (_handlers.TryGetValue(bindable, out var h)) bindable.GetType().GetEvent(Event).RemoveEventHandler(bindable, h);
            _handlers.Remove(bindable);
        }
    }

    internal sealed class TriggerCollection : ObservableCollection<TriggerBase>
    {
        readonly VisualElement _owner;
        public TriggerCollection(VisualElement owner) { _owner = owner; }
        protected override void InsertItem(int index, TriggerBase item) { base.InsertItem(index, item); item.AttachTo(_owner); }
        protected override void RemoveItem(int index) { var t = this[index]; base.RemoveItem(index); t.DetachFrom(_owner); }
        protected override void ClearItems() { var all = this.ToList(); base.ClearItems(); foreach (var t in all) t.DetachFrom(_owner); }
    }

    public abstract class Behavior : BindableObject, IAttachedObject
    {
        internal Behavior(Type associatedType) { AssociatedType = associatedType; }
        protected Type AssociatedType { get; }
        /// <summary>
        /// The associated type is never checked, so a wrong bindable fails only at the cast in
        /// Behavior&lt;T&gt; with InvalidCastException; Xamarin.Forms throws
        /// InvalidOperationException before OnAttachedTo runs.
        /// </summary>
        void IAttachedObject.AttachTo(BindableObject bindable) => OnAttachedTo(bindable);
        void IAttachedObject.DetachFrom(BindableObject bindable) => OnDetachingFrom(bindable);
        protected virtual void OnAttachedTo(BindableObject bindable) { }
        protected virtual void OnDetachingFrom(BindableObject bindable) { }
    }

    public abstract class Behavior<T> : Behavior where T : BindableObject
    {
        protected Behavior() : base(typeof(T)) { }
        protected override void OnAttachedTo(BindableObject bindable) { base.OnAttachedTo(bindable); OnAttachedTo((T)bindable); }
        protected override void OnDetachingFrom(BindableObject bindable) { OnDetachingFrom((T)bindable); base.OnDetachingFrom(bindable); }
        protected virtual void OnAttachedTo(T bindable) { }
        protected virtual void OnDetachingFrom(T bindable) { }
    }

    internal sealed class BehaviorCollection : ObservableCollection<Behavior>
    {
        readonly VisualElement _owner;
        public BehaviorCollection(VisualElement owner) { _owner = owner; }
        protected override void InsertItem(int index, Behavior item) { base.InsertItem(index, item); ((IAttachedObject)item).AttachTo(_owner); }
        protected override void RemoveItem(int index) { var b = this[index]; base.RemoveItem(index); ((IAttachedObject)b).DetachFrom(_owner); }
        protected override void ClearItems() { var all = this.ToList(); base.ClearItems(); foreach (var b in all) ((IAttachedObject)b).DetachFrom(_owner); }
    }

    [ContentProperty("Setters")]
    public sealed class VisualState
    {
        public string Name { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
    }

    [ContentProperty("States")]
    public sealed class VisualStateGroup
    {
        public string Name { get; set; }
        public IList<VisualState> States { get; } = new List<VisualState>();
        public VisualState CurrentState { get; internal set; }
    }

    /// <summary>
    /// Nothing is validated here, so duplicate group names are accepted, unlike Xamarin.Forms,
    /// which throws InvalidOperationException when VisualStateGroup names are not unique.
    /// </summary>
    public class VisualStateGroupList : ObservableCollection<VisualStateGroup> { }

    public static class VisualStateManager
    {
        public static readonly BindableProperty VisualStateGroupsProperty = BindableProperty.CreateAttached("VisualStateGroups", typeof(VisualStateGroupList), typeof(VisualStateManager), null,
            propertyChanged: (b, o, n) => { if (n is VisualStateGroupList l) l.CollectionChanged += (s, e) => GoToState((VisualElement)b, "Normal"); GoToState((VisualElement)b, "Normal"); },
            defaultValueCreator: b => { var l = new VisualStateGroupList(); l.CollectionChanged += (s, e) => GoToState((VisualElement)b, "Normal"); return l; });

        public static IList<VisualStateGroup> GetVisualStateGroups(VisualElement visualElement) => (IList<VisualStateGroup>)visualElement.GetValue(VisualStateGroupsProperty);

        public static bool GoToState(VisualElement visualElement, string name)
        {
            if (!visualElement.IsSet(VisualStateGroupsProperty) && !(visualElement.GetValue(VisualStateGroupsProperty) is VisualStateGroupList l && l.Count > 0)) return false;
            bool found = false;
            foreach (var group in (IList<VisualStateGroup>)visualElement.GetValue(VisualStateGroupsProperty))
            {
                var state = group.States.FirstOrDefault(s => s.Name == name);
                if (state == null) continue;
                found = true;
                if (group.CurrentState != null) foreach (var s in group.CurrentState.Setters) s.UnApplyTrigger(visualElement, group);
                group.CurrentState = state;
                foreach (var s in state.Setters) s.ApplyAsTrigger(visualElement, group);
            }
            return found;
        }
    }
}
