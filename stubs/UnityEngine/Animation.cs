// Stand-in for Unity's Animator, kept plain: it stores parameters, Play sets a layer's current state
// (the default state is "Idle", which is also its tag), and triggers last until the end of the frame.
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

        public bool IsName(string name) => m_State == name;
        public bool IsTag(string tag) => m_State == tag;
        public float normalizedTime => 1;
    }

    public class RuntimeAnimatorController : Object { }

    public class Animator : Behaviour
    {
        [NonSerialized] readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        [NonSerialized] readonly HashSet<string> triggers = new HashSet<string>();
        [NonSerialized] readonly Dictionary<int, string> states = new Dictionary<int, string>();

        public int layerCount { get; set; } = 2;
        public float speed { get; set; } = 1;
        public bool applyRootMotion { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;
        public void SetInteger(string name, int value) => parameters[name] = value;
        public int GetInteger(string name) => parameters.TryGetValue(name, out var v) && v is int i ? i : 0;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public float GetFloat(string name) => parameters.TryGetValue(name, out var v) && v is float f ? f : 0;

        public void SetTrigger(string name)
        {
            parameters[name] = true;
            triggers.Add(name);
        }

        public void ResetTrigger(string name)
        {
            parameters.Remove(name);
            triggers.Remove(name);
        }

        public void Play(string stateName) => Play(stateName, 0);

        public void Play(string stateName, int layer)
        {
            states[Math.Max(layer, 0)] = stateName;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo { m_State = states.TryGetValue(layerIndex, out var s) ? s : "Idle" };

        public void SetLayerWeight(int layerIndex, float weight) { }
        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { }
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { }
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { }
        public void SetLookAtPosition(Vector3 lookAtPosition) { }
        public void SetLookAtWeight(float weight, float bodyWeight, float headWeight, float eyesWeight, float clampWeight) { }

        /// <summary>No skeleton: the animator's own transform stands for every bone.</summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) => transform;

        // A trigger is consumed by the state machine in the frame it is set.
        internal override void EngineUpdate()
        {
            foreach (var t in triggers) parameters.Remove(t);
            triggers.Clear();
        }
    }
}
