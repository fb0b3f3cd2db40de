// Stand-in for the Unity engine's Animator, written for this project so its scripts can run without
// Unity. Nothing is animated: the Animator keeps the values of the parameters its controller
// declares and ignores the others. Only the members the scripts use.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name = "";
        public AnimatorControllerParameterType type = AnimatorControllerParameterType.Float;

        public AnimatorControllerParameter(string name, AnimatorControllerParameterType type)
        {
            this.name = name ?? "";
            this.type = type;
        }

        public int nameHash => Animator.StringToHash(name);

        internal AnimatorControllerParameter Copy() => (AnimatorControllerParameter)MemberwiseClone();
    }

    /// <summary>
    /// A controller as the host builds it: a list of declared parameters (no states).
    /// e.g. new RuntimeAnimatorController(new AnimatorControllerParameter("Speed", AnimatorControllerParameterType.Float)).
    /// </summary>
    public class RuntimeAnimatorController : Object
    {
        private readonly List<AnimatorControllerParameter> declared = new List<AnimatorControllerParameter>();

        public RuntimeAnimatorController(params AnimatorControllerParameter[] parameters)
        {
            if (parameters != null)
                foreach (AnimatorControllerParameter p in parameters)
                    if (p != null) declared.Add(p.Copy());
        }

        /// <summary>Copies of the declared parameters.</summary>
        public AnimatorControllerParameter[] parameters => declared.ConvertAll(p => p.Copy()).ToArray();
    }

    public class Animator : Behaviour
    {
        private RuntimeAnimatorController controller;
        private readonly Dictionary<int, AnimatorControllerParameterType> types = new Dictionary<int, AnimatorControllerParameterType>();
        private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        private readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        private readonly Dictionary<int, float> dampVelocity = new Dictionary<int, float>();

        public bool applyRootMotion;

        /// <summary>Assigning a controller declares its parameters, at 0 and false.</summary>
        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => controller;
            set
            {
                controller = value;
                types.Clear(); floats.Clear(); bools.Clear(); dampVelocity.Clear();
                foreach (AnimatorControllerParameter p in parameters)
                {
                    int h = p.nameHash;
                    if (types.ContainsKey(h)) continue;
                    types[h] = p.type;
                    if (p.type == AnimatorControllerParameterType.Float) floats[h] = 0f;
                    else bools[h] = false;
                }
            }
        }

        /// <summary>Copies of the controller's parameters.</summary>
        public AnimatorControllerParameter[] parameters =>
            controller != null ? controller.parameters : new AnimatorControllerParameter[0];

        private bool Is(int id, AnimatorControllerParameterType type) => types.TryGetValue(id, out var t) && t == type;

        public void SetFloat(int id, float value)
        {
            if (!Is(id, AnimatorControllerParameterType.Float)) return;
            floats[id] = value;
            dampVelocity[id] = 0f;
        }

        /// <summary>Moves the value toward the target, critically damped over about dampTime seconds.</summary>
        public void SetFloat(int id, float value, float dampTime, float deltaTime)
        {
            if (!Is(id, AnimatorControllerParameterType.Float)) return;
            if (dampTime <= 0f)
            {
                SetFloat(id, value);
                return;
            }
            dampVelocity.TryGetValue(id, out float velocity);
            floats[id] = Mathf.SmoothDamp(floats[id], value, ref velocity, dampTime, float.PositiveInfinity, deltaTime);
            dampVelocity[id] = velocity;
        }

        public void SetBool(int id, bool value) { if (Is(id, AnimatorControllerParameterType.Bool)) bools[id] = value; }

        /// <summary>A trigger stays set until ResetTrigger: there is no state machine to consume it.</summary>
        public void SetTrigger(int id) { if (Is(id, AnimatorControllerParameterType.Trigger)) bools[id] = true; }
        public void ResetTrigger(int id) { if (Is(id, AnimatorControllerParameterType.Trigger)) bools[id] = false; }

        /// <summary>CRC-32 of the name's UTF-8 bytes.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return unchecked((int)~crc);
        }
    }
}
