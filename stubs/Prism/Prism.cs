// Stand-in for the Prism library: the MVVM base class, the delegate commands and the event
// aggregator with the members Print2Fax calls. Small and working: properties raise
// PropertyChanged, commands call their delegates (and can always run), events reach their
// subscribers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

namespace Prism.Commands
{
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> execute;

        public DelegateCommand(Action<T> execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(T parameter) => execute(parameter);

        /// <summary>
        /// CanExecute is always true and CanExecuteChanged is never raised, unlike Prism, whose
        /// commands can take a can-execute delegate and raise the event on request.
        /// </summary>
        bool ICommand.CanExecute(object parameter) => true;

        void ICommand.Execute(object parameter) => Execute(parameter == null ? default(T) : (T)parameter);
    }

    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action execute)
            : base(o => execute())
        {
        }
    }
}

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (events)
            {
                EventBase found;
                if (!events.TryGetValue(typeof(TEventType), out found))
                {
                    found = new TEventType();
                    events[typeof(TEventType)] = found;
                }
                return (TEventType)found;
            }
        }
    }

    public abstract class EventBase
    {
    }

    public class SubscriptionToken
    {
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        /// <summary>
        /// Subscribers are held by strong references and called on the publishing thread, whereas
        /// Prism by default keeps only weak references to them.
        /// </summary>
        private readonly List<KeyValuePair<SubscriptionToken, Action<TPayload>>> subscribers = new List<KeyValuePair<SubscriptionToken, Action<TPayload>>>();

        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            var token = new SubscriptionToken();
            lock (subscribers) subscribers.Add(new KeyValuePair<SubscriptionToken, Action<TPayload>>(token, action));
            return token;
        }

        public void Unsubscribe(SubscriptionToken token)
        {
            lock (subscribers) subscribers.RemoveAll(s => s.Key == token);
        }

        public void Unsubscribe(Action<TPayload> action)
        {
            lock (subscribers) subscribers.RemoveAll(s => s.Value == action);
        }

        public void Publish(TPayload payload)
        {
            List<Action<TPayload>> actions;
            lock (subscribers) actions = subscribers.ConvertAll(s => s.Value);
            foreach (var action in actions) action(payload);
        }
    }
}
