// Stand-in for the Unity fork of the Stateless state machine (with comparers, OnUpdate and a per-frame Update).
using System;
using System.Collections.Generic;

namespace Stateless
{
	public class StateMachine<TState, TTrigger>
	{
		readonly Dictionary<TState, StateConfiguration> _states;
		readonly IEqualityComparer<TTrigger> _triggerComparer;
		Action<Transition> _onTransitioned;

		public StateMachine(TState initialState)
			: this(initialState, EqualityComparer<TState>.Default, EqualityComparer<TTrigger>.Default)
		{
		}

		public StateMachine(TState initialState, IEqualityComparer<TState> stateComparer, IEqualityComparer<TTrigger> triggerComparer)
		{
			State = initialState;
			_states = new Dictionary<TState, StateConfiguration>(stateComparer);
			_triggerComparer = triggerComparer;
		}

		public TState State { get; private set; }

		public StateConfiguration Configure(TState state)
		{
			StateConfiguration configuration;
			if (!_states.TryGetValue(state, out configuration))
			{
				configuration = new StateConfiguration();
				_states.Add(state, configuration);
			}
			return configuration;
		}

		public void OnTransitioned(Action<Transition> onTransitionAction)
		{
			_onTransitioned += onTransitionAction;
		}

		/// <summary>
		/// Leaves the current state for the first permitted destination whose guard holds; an
		/// ignored trigger does nothing, any other trigger is an error. Entry actions run at once,
		/// so a Fire inside them moves on before this one returns.
		/// </summary>
		public void Fire(TTrigger trigger)
		{
			StateConfiguration current = Configure(State);
			foreach (StateConfiguration.Rule rule in current.rules)
			{
				if (!_triggerComparer.Equals(rule.trigger, trigger) || (rule.guard != null && !rule.guard()))
				{
					continue;
				}
				if (rule.ignore)
				{
					return;
				}
				Transition transition = new Transition(State, rule.destination, trigger);
				foreach (Action<Transition> exit in current.exitActions)
				{
					exit(transition);
				}
				State = rule.destination;
				if (_onTransitioned != null)
				{
					_onTransitioned(transition);
				}
				foreach (Action<Transition> entry in Configure(State).entryActions)
				{
					entry(transition);
				}
				return;
			}
			throw new InvalidOperationException(string.Format("No valid leaving transitions are permitted from state '{0}' for trigger '{1}'.", State, trigger));
		}

		/// <summary>
		/// Runs the current state's OnUpdate actions; called once a frame by the owner.
		/// </summary>
		public void Update()
		{
			foreach (Action update in Configure(State).updateActions)
			{
				update();
			}
		}

		public class Transition
		{
			public Transition(TState source, TState destination, TTrigger trigger)
			{
				Source = source;
				Destination = destination;
				Trigger = trigger;
			}

			public TState Source { get; private set; }

			public TState Destination { get; private set; }

			public TTrigger Trigger { get; private set; }
		}

		public class StateConfiguration
		{
			internal class Rule
			{
				internal TTrigger trigger;
				internal TState destination;
				internal Func<bool> guard;
				internal bool ignore;
			}

			internal readonly List<Rule> rules = new List<Rule>();
			internal readonly List<Action<Transition>> entryActions = new List<Action<Transition>>();
			internal readonly List<Action<Transition>> exitActions = new List<Action<Transition>>();
			internal readonly List<Action> updateActions = new List<Action>();

			public StateConfiguration Permit(TTrigger trigger, TState destinationState)
			{
				return PermitIf(trigger, destinationState, null);
			}

			public StateConfiguration PermitIf(TTrigger trigger, TState destinationState, Func<bool> guard)
			{
				rules.Add(new Rule { trigger = trigger, destination = destinationState, guard = guard });
				return this;
			}

			public StateConfiguration Ignore(TTrigger trigger)
			{
				rules.Add(new Rule { trigger = trigger, ignore = true });
				return this;
			}

			// A parameterless `delegate { }` fits both overloads; the one without the optional
			// description is the better match, so such calls bind to OnEntry(Action).
			public StateConfiguration OnEntry(Action entryAction)
			{
				entryActions.Add(t => entryAction());
				return this;
			}

			public StateConfiguration OnEntry(Action<Transition> entryAction, string entryActionDescription = null)
			{
				entryActions.Add(entryAction);
				return this;
			}

			public StateConfiguration OnExit(Action exitAction)
			{
				exitActions.Add(t => exitAction());
				return this;
			}

			public StateConfiguration OnExit(Action<Transition> exitAction, string exitActionDescription = null)
			{
				exitActions.Add(exitAction);
				return this;
			}

			public StateConfiguration OnUpdate(Action updateAction)
			{
				updateActions.Add(updateAction);
				return this;
			}
		}
	}
}
