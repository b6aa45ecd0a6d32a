// Stand-in for Unity's Animator, kept plain: it stores parameters, Play sets a layer's current state
// (the default state is "Idle"), a state's tag comes from the controller (else it is the state's
// name), and a trigger plays its one-shot animation, which ends back in the default state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AvatarIKGoal
    {
        LeftFoot,
        RightFoot,
        LeftHand,
        RightHand
    }

    public enum HumanBodyBones
    {
        Hips = 0,
        Spine = 7,
        Chest = 8,
        Neck = 9,
        Head = 10,
        LeftHand = 17,
        RightHand = 18
    }

    public struct AnimatorStateInfo
    {
        internal string m_State;
        internal string m_Tag;

        public bool IsTag(string tag) => m_Tag == tag;
    }

    /// <summary>
    /// The animator controller asset, plainly: the tags of its states.
    /// </summary>
    public class RuntimeAnimatorController : Object
    {
        [Serializable]
        public class StateTag
        {
            public string state;
            public string tag;
        }

        public List<StateTag> tags = new List<StateTag>();

        internal string TagOf(string state)
        {
            foreach (var t in tags)
                if (t.state == state) return t.tag;
            return state;
        }
    }

    public class Animator : Behaviour
    {
        [NonSerialized] readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        [NonSerialized] readonly HashSet<string> triggers = new HashSet<string>();
        [NonSerialized] readonly Dictionary<int, string> states = new Dictionary<int, string>();

        public int layerCount { get; set; } = 2;
        public float speed { get; set; } = 1;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;
        public void SetInteger(string name, int value) => parameters[name] = value;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public float GetFloat(string name) => parameters.TryGetValue(name, out var v) && v is float f ? f : 0;

        public void SetTrigger(string name)
        {
            parameters[name] = true;
            triggers.Add(name);
        }

        public void Play(string stateName) => Play(stateName, 0);

        public void Play(string stateName, int layer)
        {
            states[Math.Max(layer, 0)] = stateName;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            string state = states.TryGetValue(layerIndex, out var s) ? s : "Idle";
            return new AnimatorStateInfo { m_State = state, m_Tag = runtimeAnimatorController != null ? runtimeAnimatorController.TagOf(state) : state };
        }

        public void SetLayerWeight(int layerIndex, float weight) { }
        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { }
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { }
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { }
        public void SetLookAtPosition(Vector3 lookAtPosition) { }
        public void SetLookAtWeight(float weight, float bodyWeight, float headWeight, float eyesWeight, float clampWeight) { }

        /// <summary>No skeleton: the animator's own transform stands for every bone.</summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) => transform;

        internal override bool EngineLoop => true;

        // A trigger is consumed in the frame it is set: its one-shot animation ends back in the
        // default state.
        internal override void EngineUpdate()
        {
            if (triggers.Count == 0) return;
            foreach (var t in triggers) parameters.Remove(t);
            triggers.Clear();
            states.Remove(0);
        }
    }
}
