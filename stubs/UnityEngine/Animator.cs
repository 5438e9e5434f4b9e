// Stand-in for Unity's engine API: Animator with a current state and a transition table set by the host (standing in for controller and clip assets).
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal int hash;
        public int fullPathHash { get { return hash; } }
    }

    public class Animator : Behaviour
    {
        class Transition { public string trigger, to, message; public float delay; }

        List<Transition> transitions = new List<Transition>();
        string state = "";

        public float speed { get; set; } = 1f;

        // When SetTrigger(triggerOrState) or Play(triggerOrState) is called: the state becomes toState
        // (Play: the played state when toState is null); a message is sent to the object's components at the
        // frame's animation events, delay seconds later. Several transitions of one trigger all apply.
        public void AddTransition(string triggerOrState, string toState, string message = null, float delay = 0)
        {
            transitions.Add(new Transition { trigger = triggerOrState, to = toState, message = message, delay = delay });
        }

        public void SetTrigger(string name) { Follow(name, null); }
        public void Play(string stateName) { Follow(stateName, stateName); }
        public void Play(string stateName, int layer, float normalizedTime) { Play(stateName); }

        void Follow(string name, string played)
        {
            List<Transition> found = transitions.FindAll(x => x.trigger == name);
            if (found.Count == 0 && played != null) state = played;
            foreach (Transition t in found)
            {
                state = t.to ?? played ?? state;
                if (t.message != null) EngineHost.animationEvents.Add((this, t.message, Time.time + t.delay));
            }
        }

        // A state's full path: "Base Layer.<name>" unless the name has its layer already.
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimatorStateInfo info = new AnimatorStateInfo();
            info.hash = StringToHash(state.Contains(".") ? state : "Base Layer." + state);
            return info;
        }

        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name) { h ^= c; h *= 16777619; }
            return (int)h;
        }
    }
}
