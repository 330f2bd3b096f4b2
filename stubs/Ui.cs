// Stand-in for the game's API: UI components, value observers and inspectors. The game's renderer
// is not part of it: a panel prints as plain text, and a button is clicked by its text.
using System;
using System.Collections.Generic;
using System.Linq;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Core.Syncers;
using Mafi.Localization;
using Mafi.Unity.Ui;
using Mafi.Unity.UiToolkit.Component;
using Mafi.Unity.UiToolkit.Library;

namespace Mafi.Unity.Ui
{
    public sealed class UiContext { }
}

namespace Mafi.Unity.InputControl
{
    public sealed class ShortcutsManager { }
}

namespace Mafi.Unity.UiToolkit.Component
{
    public abstract class UiComponent
    {
        // Layout only: plain text has no alignment or margins.
        public UiComponent AlignSelfCenter() => this;
        public UiComponent MarginTop(Px margin) => this;

        public abstract string ToText();

        internal virtual IEnumerable<UiComponent> Children => Array.Empty<UiComponent>();
    }

    public abstract class Container : UiComponent
    {
        private readonly List<UiComponent> m_children = new List<UiComponent>();
        private readonly string m_separator;

        protected Container(string separator) { m_separator = separator; }

        public void Add(UiComponent child) => m_children.Add(child);

        internal override IEnumerable<UiComponent> Children => m_children;

        public override string ToText() =>
            string.Join(m_separator, m_children.Select(child => child.ToText()).Where(text => text.Length > 0));
    }

    public class Row : Container
    {
        /// <summary>
        /// The gap is ignored here, and children are printed joined by one space. A row in the
        /// game's UI lays its children side by side with this gap.
        /// </summary>
        public Row(Px gap) : base(" ") { }
    }

    public class Column : Container
    {
        /// <summary>
        /// The gap is ignored here, and each child is printed on its own line.
        /// </summary>
        public Column(Px gap) : base("\n") { }
    }

    public class Label : UiComponent
    {
        private readonly LocStrFormatted m_text;

        public Label(LocStrFormatted text) { m_text = text; }

        public override string ToText() => m_text.Value;
    }

    public class Icon : UiComponent
    {
        /// <summary>
        /// The path is ignored here, and the icon prints as nothing, whereas the game's icon shows
        /// the image at this path.
        /// </summary>
        public Icon(string path) { }

        public Icon Small() => this;

        public override string ToText() => "";
    }
}

namespace Mafi.Unity.UiToolkit.Library
{
    public readonly struct Px
    {
        public readonly int Points;

        public Px(int points) { Points = points; }
    }

    public static class PxExtensions
    {
        public static Px pt(this int points) => new Px(points);
    }

    public class ButtonText : UiComponent
    {
        private readonly Action m_onClick;
        private bool m_selected;

        public ButtonText(LocStrFormatted text, Action onClick)
        {
            Text = text.Value;
            m_onClick = onClick;
        }

        public string Text { get; }

        public ButtonText Selected(bool selected)
        {
            m_selected = selected;
            return this;
        }

        public void Click() => m_onClick();

        public override string ToText() => m_selected ? $"[>{Text}<]" : $"[{Text}]";
    }
}

namespace Mafi.Unity.Ui.Library
{
    public class DisplayWithIcon : UiComponent
    {
        private string m_value = "";

        /// <summary>
        /// The icon path is ignored here, and only the value set last is printed.
        /// </summary>
        public DisplayWithIcon(string iconPath) { }

        public DisplayWithIcon Value(int value) => Value(new LocStrFormatted(value.ToString()));

        public DisplayWithIcon Value(LocStrFormatted value)
        {
            m_value = value.Value;
            return this;
        }

        public override string ToText() => m_value;
    }
}

namespace Mafi.Core.Syncers
{
    /// <summary>Holds observers, and calls each on a sync where one of its values changed.</summary>
    public interface IObserversHost
    {
        void AddObserver(Func<object>[] getters, Action<object[]> onChange);
    }

    public static class ObserveExtensions
    {
        public static Observer<T1> Observe<T1>(this IObserversHost host, Func<T1> getter) =>
            new Observer<T1>(host, new Func<object>[] { () => getter() });
    }

    public abstract class ObserverChain
    {
        private readonly Func<object>[] m_getters;

        protected ObserverChain(IObserversHost host, Func<object>[] getters)
        {
            Host = host;
            m_getters = getters;
        }

        protected IObserversHost Host { get; }

        protected Func<object>[] With<T>(Func<T> getter) => m_getters.Concat(new Func<object>[] { () => getter() }).ToArray();

        protected void Register(Action<object[]> onChange) => Host.AddObserver(m_getters, onChange);
    }

    public sealed class Observer<T1> : ObserverChain
    {
        internal Observer(IObserversHost host, Func<object>[] getters) : base(host, getters) { }
        public Observer<T1, T2> Observe<T2>(Func<T2> getter) => new Observer<T1, T2>(Host, With(getter));
        public void Do(Action<T1> action) => Register(v => action((T1)v[0]));
    }

    public sealed class Observer<T1, T2> : ObserverChain
    {
        internal Observer(IObserversHost host, Func<object>[] getters) : base(host, getters) { }
        public Observer<T1, T2, T3> Observe<T3>(Func<T3> getter) => new Observer<T1, T2, T3>(Host, With(getter));
        public void Do(Action<T1, T2> action) => Register(v => action((T1)v[0], (T2)v[1]));
    }

    public sealed class Observer<T1, T2, T3> : ObserverChain
    {
        internal Observer(IObserversHost host, Func<object>[] getters) : base(host, getters) { }
        public Observer<T1, T2, T3, T4> Observe<T4>(Func<T4> getter) => new Observer<T1, T2, T3, T4>(Host, With(getter));
        public void Do(Action<T1, T2, T3> action) => Register(v => action((T1)v[0], (T2)v[1], (T3)v[2]));
    }

    public sealed class Observer<T1, T2, T3, T4> : ObserverChain
    {
        internal Observer(IObserversHost host, Func<object>[] getters) : base(host, getters) { }
        public Observer<T1, T2, T3, T4, T5> Observe<T5>(Func<T5> getter) => new Observer<T1, T2, T3, T4, T5>(Host, With(getter));
        public void Do(Action<T1, T2, T3, T4> action) => Register(v => action((T1)v[0], (T2)v[1], (T3)v[2], (T4)v[3]));
    }

    public sealed class Observer<T1, T2, T3, T4, T5> : ObserverChain
    {
        internal Observer(IObserversHost host, Func<object>[] getters) : base(host, getters) { }
        public void Do(Action<T1, T2, T3, T4, T5> action) => Register(v => action((T1)v[0], (T2)v[1], (T3)v[2], (T4)v[3], (T5)v[4]));
    }
}

namespace Mafi.Unity.Ui.Library.Inspectors
{
    public sealed class PanelWithHeader : Container
    {
        private LocStrFormatted m_title;

        internal PanelWithHeader(UiComponent[] content) : base("\n") => Array.ForEach(content, Add);

        public PanelWithHeader Title(LocStrFormatted title)
        {
            m_title = title;
            return this;
        }

        public override string ToText() => $"== {m_title} ==\n" + base.ToText();
    }

    /// <summary>The window that the game opens when the player clicks an entity.</summary>
    public abstract class BaseInspector<T> : IObserversHost where T : LayoutEntity
    {
        private readonly List<PanelWithHeader> m_panels = new List<PanelWithHeader>();
        private readonly List<ObservedValues> m_observers = new List<ObservedValues>();
        private bool m_statusOnTop;

        /// <summary>
        /// The UI context is ignored in this stub.
        /// </summary>
        protected BaseInspector(UiContext context) { }

        public T Entity { get; private set; }

        protected void EmbedStatusToTheTop() => m_statusOnTop = true;

        protected PanelWithHeader AddPanelWithHeader(params UiComponent[] content)
        {
            var panel = new PanelWithHeader(content);
            m_panels.Add(panel);
            return panel;
        }

        void IObserversHost.AddObserver(Func<object>[] getters, Action<object[]> onChange) =>
            m_observers.Add(new ObservedValues(getters, onChange));

        /// <summary>Called by the game when the player opens the inspector on an entity.</summary>
        public void Open(T entity)
        {
            Entity = entity;
            m_observers.ForEach(observer => observer.Last = null);
        }

        /// <summary>Called by the game while the inspector is open: every observer whose values changed
        /// since the last sync, or that has not synced yet, is called.</summary>
        public void SyncUpdate() => m_observers.ForEach(observer => observer.Sync());

        public void ClickButton(string text)
        {
            IEnumerable<UiComponent> WithDescendants(UiComponent component) =>
                new[] { component }.Concat(component.Children.SelectMany(WithDescendants));
            ButtonText button = m_panels.SelectMany(WithDescendants).OfType<ButtonText>().FirstOrDefault(b => b.Text == text)
                ?? throw new InvalidOperationException($"No button '{text}'.");
            button.Click();
        }

        public string ToText() =>
            (m_statusOnTop ? (Entity.IsEnabled ? "Working" : "Paused") + "\n" : "") + string.Join("\n", m_panels.Select(p => p.ToText()));

        private sealed class ObservedValues
        {
            private readonly Func<object>[] m_getters;
            private readonly Action<object[]> m_onChange;

            public ObservedValues(Func<object>[] getters, Action<object[]> onChange)
            {
                m_getters = getters;
                m_onChange = onChange;
            }

            public object[] Last { get; set; }

            public void Sync()
            {
                object[] values = m_getters.Select(getter => getter()).ToArray();
                if (Last == null || !values.SequenceEqual(Last))
                {
                    Last = values;
                    m_onChange(values);
                }
            }
        }
    }
}
