// Stand-in for the game's state machines: EntityStateMachine and NetworkStateMachine.
using EntityStates;
using UnityEngine;

namespace RoR2
{
    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType, mainStateType;

        public EntityState state { get; private set; }
        public EntityState nextState { get; private set; }

        // The first state starts before the first FixedUpdate, after every Awake has run.
        private void Start()
        {
            if (state == null && nextState == null) SetState(EntityStateCatalog.InstantiateState(initialStateType) ?? new Idle());
        }

        private void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            state?.FixedUpdate();
        }

        private void Update() => state?.Update();

        private void OnDestroy() => state?.OnExit();

        public void SetNextState(EntityState newNextState)
        {
            newNextState.outer = this;
            nextState = newNextState;
        }

        public bool CanInterruptState(InterruptPriority interruptPriority)
        {
            var current = nextState ?? state;
            return current == null || current.GetMinimumInterruptPriority() <= interruptPriority;
        }

        public bool SetInterruptState(EntityState newNextState, InterruptPriority interruptPriority)
        {
            if (!CanInterruptState(interruptPriority)) return false;
            SetNextState(newNextState);
            return true;
        }

        public bool HasPendingState() => nextState != null;

        public void SetNextStateToMain() => SetNextState(EntityStateCatalog.InstantiateState(mainStateType) ?? new Idle());

        // The old state exits before the new one enters; a state may queue its successor in OnEnter.
        public void SetState(EntityState newState)
        {
            nextState = null;
            newState.outer = this;
            state?.OnExit();
            state = newState;
            state.OnEnter();
        }

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName)
        {
            foreach (var machine in gameObject.GetComponents<EntityStateMachine>())
                if (machine.customName == customName) return machine;
            return null;
        }
    }

    /// <summary>
    /// This only holds the list. The game's NetworkStateMachine also sends each listed machine's
    /// state changes over the network, which nothing here does.
    /// </summary>
    public class NetworkStateMachine : MonoBehaviour { public EntityStateMachine[] stateMachines = new EntityStateMachine[0]; }
}
