// Stand-in for the Unity engine's post-processing volumes (Volume, VolumeProfile, URP's Bloom,
// ColorAdjustments, Vignette), written for this project so its scripts can run without Unity. Nothing
// is rendered: profiles and their parameters keep the values the scripts set. Only the members the
// scripts use.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Rendering
{
    /// <summary>A parameter: its value and whether the volume overrides it.</summary>
    public abstract class VolumeParameter
    {
        public bool overrideState;
    }

    public class VolumeParameter<T> : VolumeParameter
    {
        protected T m_Value;

        public VolumeParameter(T value, bool overrideState)
        {
            m_Value = value;
            this.overrideState = overrideState;
        }

        public virtual T value { get => m_Value; set => m_Value = value; }

        /// <summary>Sets the value and marks it overridden.</summary>
        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }
    }

    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { }
    }

    public class MinFloatParameter : FloatParameter
    {
        public float min;
        public MinFloatParameter(float value, float min, bool overrideState = false) : base(value, overrideState)
        {
            this.min = min;
            m_Value = Math.Max(value, min);
        }
        public override float value { get => m_Value; set => m_Value = Math.Max(value, min); }
    }

    public class ClampedFloatParameter : FloatParameter
    {
        public float min;
        public float max;
        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState)
        {
            this.min = min;
            this.max = max;
            m_Value = Mathf.Clamp(value, min, max);
        }
        public override float value { get => m_Value; set => m_Value = Mathf.Clamp(value, min, max); }
    }

    /// <summary>A set of parameters (its public VolumeParameter fields) kept in a profile.</summary>
    public class VolumeComponent : ScriptableObject
    {
        public void SetAllOverridesTo(bool state)
        {
            foreach (FieldInfo f in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                if (f.GetValue(this) is VolumeParameter p) p.overrideState = state;
        }
    }

    /// <summary>A list of volume components, at most one of each type.</summary>
    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public T Add<T>(bool overrides = false) where T : VolumeComponent, new()
        {
            if (Has<T>()) throw new InvalidOperationException("Component already exists in the volume");
            var component = new T { name = typeof(T).Name };
            component.SetAllOverridesTo(overrides);
            components.Add(component);
            return component;
        }

        public bool Has<T>() where T : VolumeComponent
        {
            foreach (VolumeComponent c in components)
                if (c is T) return true;
            return false;
        }

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (VolumeComponent c in components)
                if (c is T t) { component = t; return true; }
            component = null;
            return false;
        }
    }

    /// <summary>A volume's settings: its profile.</summary>
    public class Volume : MonoBehaviour
    {
        public bool isGlobal = true;
        public VolumeProfile profile;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class Bloom : VolumeComponent
    {
        public MinFloatParameter threshold = new MinFloatParameter(0.9f, 0f);
        public MinFloatParameter intensity = new MinFloatParameter(0f, 0f);
        public ClampedFloatParameter scatter = new ClampedFloatParameter(0.7f, 0f, 1f);
    }

    public class ColorAdjustments : VolumeComponent
    {
        public FloatParameter postExposure = new FloatParameter(0f);
        public ClampedFloatParameter contrast = new ClampedFloatParameter(0f, -100f, 100f);
        public ClampedFloatParameter saturation = new ClampedFloatParameter(0f, -100f, 100f);
    }

    public class Vignette : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
        public ClampedFloatParameter smoothness = new ClampedFloatParameter(0.2f, 0.01f, 1f);
    }
}
